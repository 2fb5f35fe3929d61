/*
 * Parses a monthly access log into a list of timestamped IPv4 addresses. The base class supplies
 * the raw bytes and a reference date; Parse skips a 64-byte header and reads 7-byte records, and
 * Count and the indexer expose the result.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace norriNia.FileOperation
{
    public class cArchiveAccess : cArchiveBase
    {
        public struct eData
        {
            public DateTime Time;
            public IPAddress IP;

            public override string ToString()
            {
                return Time.ToString("HH:mm:ss") + " : " + IP.ToString();
            }
        }

        
        
        List<eData> list = new List<eData>();

        public cArchiveAccess(byte[] data):base(data)
        {
            Parse();
        }

        private void Parse()
        {
            list.Clear();
            // Runs only while a whole 7-byte record remains, so a partial trailing record is
            // dropped.
            for (int i = 64; i + 6 < _data.Length; i += 7)
            {
                eData data = new eData();
                // Steps back by the reference date's own day number, landing on the last day of
                // the previous month at the same time of day, then adds the offset decoded from
                // the record's first three bytes; e.g. day 15 steps back 15 days.
                data.Time = (_datetime.AddDays((-_datetime.Day)) + Byte3ToData(_data, i));
                data.IP = new IPAddress(new byte[]{
                    _data[i+3],_data[i+4],_data[i+5],_data[i+6]});
                list.Add(data);
            }
        }

        public int Count
        {
            get { return list.Count; }
        }

        public eData this[int index]
        {
            get { return list[index]; }
        }

        /// <summary>
        /// Remote path with forward slashes; GetFileNameLocal builds the same relative path with
        /// backslashes.
        /// </summary>
        public static string GetFileName(DateTime dt)
        {
            return @"/arch/" + dt.Year.ToString("0000") + @"/" + dt.Month.ToString(
                "00") + @"/access.dat";
        }

        public static string GetFileNameLocal(DateTime dt)
        {
            return @"arch\" + dt.Year.ToString("0000") + @"\" + dt.Month.ToString(
                "00") + @"\access.dat";
        }
    }
}
