/*
 * Reads a daily archive of analog samples. The constructor checks the archive type and, by file
 * version, the exact length and the size of one record; GetData then walks the records after the
 * 64-byte header to build one timestamped series for a channel. Each record holds 16-bit values in
 * channel order, and successive records lie Okres seconds apart, starting from the base class's
 * reference time.
 */
using System;
using System.Collections.Generic;

namespace norriNia.FileOperation
{
    public class cArchiwumAnalog : cArchiveBase
    {
        public struct eData
        {
            public DateTime Time;
            public Nullable<double> Value;

            public override string ToString()
            {
                return Time.ToString(@"HH:mm:ss") + " : " + ((Value.HasValue ? Value.ToString() : "--.-"));
            }
        }

        #region Deklaracja danych w plikach

        /// <summary>
        /// The constructor fills this with an empty list for channels 0-10; GetData builds its own
        /// lists and never adds to these.
        /// </summary>
        public Dictionary<eArchiveAnalog, List<eData>> Dane = new Dictionary<eArchiveAnalog, List<eData>>();
       
        /// <summary>
        /// Bytes per record: 20 for version 0.1, 22 for 0.2, 24 for 0.3 and 0.4.
        /// </summary>
        int Delta = 20;

        int Okres = 60; //Co ile sekund jest wykonywane próbkowanie
        
        #endregion
        public cArchiwumAnalog(byte[] data):base(data)
        {
            for (int i = 0; i < 11; i++)
            {
                Dane.Add((eArchiveAnalog)i, new List<eData>());
            }
            if (_ArchiveType != eArchiveType.Analog)
            {
                throw new Exception("Nie odpowiedni typ danych !");
            }
            // Each fixed length is a 64-byte header plus one record per minute for a day, e.g. 64
            // + 1440 × 20 = 28864.
            if (FileVersion == new Version("0.1.0.0"))
            {
                if (data.Length != 28864)
                {
                    throw new Exception("Bład. dane powinny mieć długość: 28864");
                }
                Delta = 20;
            }
            else if (FileVersion == new Version("0.2.0.0"))
            {
                if (data.Length != 31744)
                {
                    throw new Exception("Bład. dane powinny mieć długość: 31744");
                }
                Delta = 22;
            }
            else if (FileVersion == new Version("0.3.0.0"))
            {
                if (data.Length != 34624)
                {
                    throw new Exception("Bład. dane powinny mieć długość: 34624");
                }
                Delta = 24;
            }
            else if (FileVersion == new Version("0.4.0.0"))
            {
                // Version 0.4 keeps the sample period in header byte 38; e.g. 30 s gives (60/30) ×
                // 34560 + 64 = 69184 bytes, 34560 being 1440 records of 24 bytes. A period of 0
                // throws DivideByZeroException, and a period that does not divide 60 is rounded
                // down by integer division.
                Okres = data[38];

                int longData = ((60 / Okres) * 34560) + 64;

                if (data.Length != longData)
                {
                    throw new Exception("Bład. dane powinny mieć długość: " + longData.ToString());
                }
                Delta = 24;
            }
            else
            {
                throw new Exception("Nieobsługiwana wersja pliku: " + FileVersion.ToString());
            }
        }

        public List<eData> GetData(eArchiveAnalog a)
        {
            // Channel n sits at byte 2n within a record, except the two set points, which are
            // placed at 20 and 22 below.
            int pos = ((int)a) * 2;
            if (a == eArchiveAnalog.OBROTY_PODAJNIKA_NA_MIN)
            {
                // The feeder speed channel is read only from version 0.2 files; every other
                // version returns an empty list.
                if (FileVersion != new Version("0.2.0.0"))
                {
                    return new List<eData>();
                }
            }
            // Versions 0.1 and 0.2 keep 20 and 22 bytes a record, without the two set points.
            if ((a == eArchiveAnalog.TEMP_ZadanaRegPok || a == eArchiveAnalog.TEMP_ZadanaRegPodl) && Delta < 24)
            {
                return new List<eData>();
            }
            if (a == eArchiveAnalog.TEMP_ZadanaRegPok)
            {
                pos = 20;
            }
            else if (a == eArchiveAnalog.TEMP_ZadanaRegPodl)
            {
                pos = 22;
            }
            List<eData> list = new List<eData>();
            pos += 64 ;
            DateTime t = _datetime;
            while(pos < _data.Length)
            {                
                eData d = new eData();
                d.Time = t;
                short v = BitConverter.ToInt16(_data,pos);
                
                // This raw value marks a missing sample, which is stored as null.
                if (v == -30584)
                {
                    d.Value = null;
                }
                else
                {
                    if (a == eArchiveAnalog.OBROTY_PODAJNIKA_NA_MIN)
                    {
                        // Feeder values are scaled by 100/60, so 30 becomes 50; other channels are
                        // tenths, so 215 becomes 21.5.
                        d.Value = v / 60.0d * 100.0d;                        
                    }
                    else
                    {
                        d.Value = v / 10.0d;
                    }
                }                
                list.Add(d);
                pos += Delta;
                t = t.AddSeconds(Okres);
            }
            return list;
        }

        public static string GetFileName(DateTime dt)
        {
            // One file per day; GetFileNameLocal gives the same path with backslashes.
            return @"/arch/" + dt.Year.ToString("0000") + @"/" + dt.Month.ToString(
                "00") + @"/arch" + dt.Day.ToString("00") + ".dat";
        }

        public static string GetFileNameLocal(DateTime dt)
        {
            return @"arch\" + dt.Year.ToString("0000") + @"\" + dt.Month.ToString(
                "00") + @"\arch" + dt.Day.ToString("00") + ".dat";
        }

    }
}
