/*
 * The controller's parameters as one list: one cParametr for each parameter code (Cmd3 of its
 * standard read 1,0,code and write 2,0,code). cParamListHandling fills it from the controller or
 * a file and stores it with BinaryFormatter, so both classes are serializable.
 */
using System;
using System.Collections.Generic;
using norriNia.Command;
using norriNia.Data;

namespace norriNia.Parametr
{
    [Serializable]
    public class cParamList
    {
        [Serializable]
        public struct sInfo
        {
            public Version Wersja;
        }

        public sInfo Info;

        private List<cParametr> list = new List<cParametr>();

        public cParamList(byte[] codes)
        {
            for (int i = 0; i < codes.Length; i++)
                list.Add(new cParametr(codes[i]));
        }

        /// <summary>
        /// Kody parametrów sterownika: każdy kod zarejestrowany jako standardowy odczyt (1,0,kod),
        /// bez offsetów czujników 0x00-0x07 (kalibracja), chyba że WithCalib. Only one set is
        /// known, so every version gets it.
        /// </summary>
        public static byte[] GetParamZestaw(Version Wersja, bool WithCalib)
        {
            List<byte> codes = new List<byte>();
            for (int code = WithCalib ? 0x00 : 0x08; code <= 0xFF; code++)
            {
                if (cCommand.GetCmd(1, 0, (byte)code) != null)
                    codes.Add((byte)code);
            }
            return codes.ToArray();
        }

        public int Count
        {
            get { return list.Count; }
        }

        public cParametr this[int index]
        {
            get { return list[index]; }
        }

        /// <summary>
        /// The parameter whose read command (in Read) or write command (in Write) has this CId.
        /// </summary>
        public cParametr this[CId cid, eMode Mode]
        {
            get
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (cid.Cmd2 == 0 && cid.Cmd3 == list[i].Code
                        && ((Mode == eMode.Read && cid.Cmd1 == 1) || (Mode == eMode.Write && cid.Cmd1 == 2)))
                        return list[i];
                }
                return null;
            }
        }

        public int CountByStatus(eParamStatus Status)
        {
            int count = 0;
            for (int i = 0; i < list.Count; i++)
                if (list[i].Status == Status) count++;
            return count;
        }

        public void Clear()
        {
            list.Clear();
        }

        public void Add(cParametr Param)
        {
            list.Add(Param);
        }
    }

    [Serializable]
    public class cParametr
    {
        public eParamStatus Status = eParamStatus.Undefined;
        public IBaseData Data;
        internal byte Code;

        public cParametr(byte Code)
        {
            this.Code = Code;
        }

        public CId WriteCid
        {
            get { return new CId(2, 0, Code); }
        }

        public cCommand ReadCMD()
        {
            return cCommand.GetCmd(new CId(1, 0, Code));
        }

        public cCommand WriteCMD()
        {
            return cCommand.GetCmd(WriteCid, Data);
        }
    }
}
