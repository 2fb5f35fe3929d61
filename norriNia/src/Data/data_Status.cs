/*
 * Decodes one status packet from the controller into public fields: eight temperature readings
 * with their sensor states, output and input bit masks, operating modes, set points, a 32-bit
 * alarm mask, the controller clock and feeder and fuel data. FromData reads fixed byte offsets,
 * and the fields from offset 34 on sit inside a try block, so a shorter packet fills what it can
 * and leaves the rest at their earlier or initial values. Output, Input, Alarm and GetAlarmList
 * test single bits of the stored masks. Clone gives a copy that can be kept as a snapshot while
 * this object decodes the next packet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norriNia.Comm;

namespace norriNia.Data
{
    public class data_Status: IBaseData, ICloneable
    {
        #region Status Wejœæ/WyjϾ
        private byte _Output;
        private byte _Input;
        private byte _GrzPod;
        public bool Output(eOUTPUT_STATE eo)
        {
            // Tests bit n of _Output, where n is the enum value; << binds tighter than &, so the
            // shift happens first. For example, _Output 0x05 makes values 0 and 2 true.
            return ((_Output & 0x1 << (int)eo) == 0x00) ? false : true;
        }

        public bool Input(eINPUT_STATE data)
        {
            // Same bit test on _Input, which FromData fills from byte 53.
            return ((_Input & 0x1 << (int)data) == 0x00) ? false : true;
        }

        #endregion

        #region Status temperatur

        public enum AI_STATE : byte
        {
            AI_OK = 0x00,
            AI_NONE = 0x01,
            AI_ERR = 0x02
        }

        /// <summary>
        /// One pair per sensor: Value is the raw tenths divided by ten, State comes from the
        /// matching status byte. Value is filled even when State is not AI_OK.
        /// </summary>
        public struct sAnalog
        {
            public float Value;
            public AI_STATE State;
        }
        public sAnalog TEMP_PODL = new sAnalog();
        public sAnalog TEMP_WEW = new sAnalog();
        public sAnalog TEMP_ZEW = new sAnalog();
        public sAnalog TEMP_CWU = new sAnalog();
        public sAnalog TEMP_POWR = new sAnalog();
        public sAnalog TEMP_POD = new sAnalog();
        public sAnalog TEMP_CO = new sAnalog();
        public sAnalog TEMP_SPALIN = new sAnalog();

        public eRegulatorKotla RegulatorKotla;
        public eTrybPracy TrybPracy = eTrybPracy.TrybAutomatyczny;
        public eTrybPracyCWU TrybPracyCWU = eTrybPracyCWU.Off;
        public eRegulatorWew RegulatorWew;
        public short TempZadCO;
        public short TempZadCWU;
        public short MocDmuchawa;
        public DateTime DateAndTime = DateTime.MinValue;

        private UInt32 _AlarmBit;
        public UInt32 AlarmBit
        {
            set { _AlarmBit = value; }
            get { return _AlarmBit; }
        }
        public int GetAlarmCount()
        {
            // Counts set bits by dropping the zeros from the binary text: 0xB gives "1011", then
            // "111", so 3.
            string s = Convert.ToString(_AlarmBit, 2).Replace("0", "");
            return s.Length;
        }
        public bool Alarm(eAlarmy Alarm)
        {
            return ((_AlarmBit & 0x1 << (int)Alarm) == 0) ? false : true;
        }
        public eAlarmy[] GetAlarmList()
        {
            List<eAlarmy> list = new List<eAlarmy>();
            // Bit i maps straight to eAlarmy value i, in ascending order; a set bit with no named
            // enum member still appears as a bare number.
            for (int i = 0; i < 32; i++)
            {
                if (((_AlarmBit & 0x1 << i) != 0))
                {
                    list.Add((eAlarmy)i);
                }
            }
            return list.ToArray();
        }
        public bool Grzanie;
        public eTypPompa TypPompa;
        public ePrivileges Privileges;
        public Boolean? ObnizonaCO = null;
        public Boolean? ObnizonaCWU = null;
        public eTempND TempND = eTempND.TempDzienna;
        public float ObnizonaCODelta;
        public float ObnizonaCWUDelta;
        /// <summary>
        /// These start at all-ones or MaxValue and keep those values when a packet is too short to
        /// reach their offsets.
        /// </summary>
        public uint CzasPracyPodajnika = 0xFFFFFFFF;
        public DateTime DataZasypu = DateTime.MaxValue;
        public uint NowyZasypMin = 0xFFFF;
        public byte ProcentPoziomWegla = 0xFF;
        public byte PodawanieProcent = 0xFF;

        public float ZadTempDziennaRegPok;
        public float ZadTempNocnaRegPok;

        public float ZadTempDziennaProgPodl;
        public float ZadTempNocnaProgPodl;

        public eTempND ProgPodlogowy = eTempND.TempDzienna;

        public bool TrybLato;
        #endregion

        public void FromData(byte[] Data)
        {
            // Bytes 0-7 are the sensor states, in the same order as the raw readings at 8-23.
            TEMP_PODL.State = (AI_STATE)Data[0];
            TEMP_WEW.State = (AI_STATE)Data[1];
            TEMP_ZEW.State = (AI_STATE)Data[2];
            TEMP_CWU.State = (AI_STATE)Data[3];
            TEMP_POWR.State = (AI_STATE)Data[4];
            TEMP_POD.State = (AI_STATE)Data[5];
            TEMP_CO.State = (AI_STATE)Data[6];
            TEMP_SPALIN.State = (AI_STATE)Data[7];

            // Each reading is a signed 16-bit value in tenths, in BitConverter's machine byte
            // order; e.g. bytes 0xE7,0x00 on a little-endian machine give 231, stored as 23.1.
            TEMP_PODL.Value = (float)BitConverter.ToInt16(Data, 8) / 10;
            TEMP_WEW.Value = (float)BitConverter.ToInt16(Data, 10) / 10;
            TEMP_ZEW.Value = (float)BitConverter.ToInt16(Data, 12) / 10;
            TEMP_CWU.Value = (float)BitConverter.ToInt16(Data, 14) / 10;
            TEMP_POWR.Value = (float)BitConverter.ToInt16(Data, 16) / 10;
            TEMP_POD.Value = (float)BitConverter.ToInt16(Data, 18) / 10;
            TEMP_CO.Value = (float)BitConverter.ToInt16(Data, 20) / 10;
            TEMP_SPALIN.Value = (float)BitConverter.ToInt16(Data, 22) / 10;

            _Output = Data[24];
            _GrzPod = Data[25];
            TrybPracy = (eTrybPracy)Data[26];
            RegulatorKotla = (eRegulatorKotla)Data[27];
            TrybPracyCWU = (eTrybPracyCWU)Data[28];
            // Set points and fan power are single bytes widened to short, so they only range
            // 0-255.
            TempZadCO = Data[29];
            TempZadCWU  = Data[30];
            MocDmuchawa = Data[31];

            string sDate;

            #region Alarmy
            // Bytes 32-33 form the low half of the alarm mask and bytes 54-55 the high half, read
            // only when the packet has at least 56 bytes; e.g. 0x01,0x00 and 0x00,0x80 give
            // 0x80000001.
            if(Data.Length > 55)
            {
                AlarmBit = BitConverter.ToUInt32(new byte[]{
                    Data[32],Data[33],Data[54],Data[55]},0);
            }
            else
            {
                AlarmBit = BitConverter.ToUInt32(new byte[]{
                    Data[32],Data[33],0x00,0x00},0);
            }

            // Any index past the end of the packet throws here, the catch ends decoding, and
            // fields not yet reached keep their earlier values.
            try
            {
                TypPompa = (eTypPompa)Data[34];
                Privileges = (ePrivileges)Data[35];

                #region Data i czas
                // The year is stored as an offset from 2000; the six bytes are built into
                // "yyyy-MM-dd HH:mm:ss" text and parsed, so an invalid date throws and stops the
                // rest of the decoding.
                sDate = (Data[36] + 2000).ToString("0000") + "-";
                sDate += Data[37].ToString("00") + "-";
                sDate += (Data[38]).ToString("00") + " ";
                sDate += Data[39].ToString("00") + ":";
                sDate += Data[40].ToString("00") + ":";
                sDate += Data[41].ToString("00");
                DateAndTime = DateTime.Parse(sDate);
                #endregion	
                // Only the value 1 means true; every other byte reads as false.
                ObnizonaCO = (Data[42] == 1) ? true : false;
                ObnizonaCWU = (Data[43] == 1) ? true : false;
                Grzanie = (Data[44] == 1) ? true : false;
                RegulatorWew = (eRegulatorWew)Data[45];
                TempND = (eTempND)Data[46];
                ZadTempDziennaRegPok = ((float)BitConverter.ToInt16(Data, 47)) / 10;
                ZadTempNocnaRegPok = ((float)BitConverter.ToInt16(Data, 49)) / 10;
                ObnizonaCODelta = Data[51];
                ObnizonaCWUDelta = Data[52];            
                _Input = Data[53];   
                #endregion

                // Uses bytes 56-59, since bytes 54-55 were already taken for the high half of the
                // alarm mask.
                CzasPracyPodajnika = BitConverter.ToUInt32(Data, 56);

                #region Data i czas zasypu
                sDate = (Data[60] + 2000).ToString("0000") + "-";
                sDate += Data[61].ToString("00") + "-";
                sDate += (Data[62]).ToString("00") + " ";
                sDate += Data[63].ToString("00") + ":";
                sDate += Data[64].ToString("00") + ":00";
                // The refill date has no seconds byte; unlike the clock above, a bad date here
                // becomes MaxValue through TryParse and decoding continues.
                if (!DateTime.TryParse(sDate, out DataZasypu))
                {
                    DataZasypu = DateTime.MaxValue;
                }
                #endregion

                // A 24-bit count built from bytes 65, 66 and 69 as low, middle and high bytes,
                // because 67 and 68 hold other fields; e.g. 0x10,0x00,0x01 gives 0x010010 = 65552.
                NowyZasypMin = BitConverter.ToUInt32(new byte[] {
                            Data[65],Data[66],Data[69],0},0);
                ProcentPoziomWegla = Data[67];
                PodawanieProcent = Data[68];

                ZadTempDziennaProgPodl = ((float)BitConverter.ToInt16(Data, 70)) / 10;
                ZadTempNocnaProgPodl = ((float)BitConverter.ToInt16(Data, 72)) / 10;

                ProgPodlogowy = (eTempND)Data[74];
                TrybLato = Data[75] == 1 ? true : false;
            }
            catch
            {
            }
        }
        public byte[] ToData()
        {
            byte[] packet = new byte[0];

            return packet;
        }

        public string ValueText
        {
            get
            {
                string sAns;
                sAns = "TEMP_Z1.Value: " + TEMP_PODL.Value.ToString() + "\n";
                sAns += "TEMP_WEW.Value: " + TEMP_WEW.Value.ToString() + "\n";
                sAns += "TEMP_ZEW.Value: " + TEMP_ZEW.Value.ToString() + "\n";
                sAns += "TEMP_CWU.Value: " + TEMP_CWU.Value.ToString() + "\n";
                sAns += "TEMP_POWR.Value: " + TEMP_POWR.Value.ToString() + "\n";
                sAns += "TEMP_POD.Value: " + TEMP_POD.Value.ToString() + "\n";
                sAns += "TEMP_CO.Value: " + TEMP_CO.Value.ToString() + "\n";
                sAns += "TEMP_SPALIN.Value: " + TEMP_SPALIN.Value.ToString();
                return sAns;
            }

        }
        #region ICloneable Members

        public object Clone()
        {
            // All fields are value types, so the copy does not change when this object later
            // decodes another packet.
            return MemberwiseClone();
        }
        #endregion
    }
}
