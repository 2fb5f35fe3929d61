/*
 * Where each parameter's value lies in the memory archive (cArchiveMemory): the parameters of the
 * full set, calibration included, laid end to end in the block that follows the 64-byte header,
 * each as long as the data of a new value of its type.
 */
using System;
using norriNia.Command;
using norriNia.Data;
using norriNia.Parametr;

namespace norriNia.FileOperation
{
    public class cArchiveChanges
    {
        public class cParams
        {
            /// <summary>
            /// Początek wartości w bloku za nagłówkiem
            /// </summary>
            public int index;
            public int DataLength;
            public IBaseData Value;
            private byte Code;

            public cParams(byte Code)
            {
                this.Code = Code;
            }

            /// <summary>
            /// Nowa wartość typu parametru
            /// </summary>
            public IBaseData GetBaseData()
            {
                return cCommand.GetCmd(new CId(1, 0, Code)).RcvData;
            }
        }

        public static cParams[] GetList(Version version)
        {
            byte[] codes = cParamList.GetParamZestaw(version, true);
            cParams[] ret = new cParams[codes.Length];
            int index = 0;
            for (int i = 0; i < codes.Length; i++)
            {
                ret[i] = new cParams(codes[i]);
                ret[i].index = index;
                ret[i].DataLength = ret[i].GetBaseData().ToData().Length;
                index += ret[i].DataLength;
            }
            return ret;
        }
    }
}
