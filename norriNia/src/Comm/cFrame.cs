/*
 * The controller's frame: START, LEN low byte, LEN high byte, CMD1, CMD2, CMD3, DATA (LEN bytes),
 * SUM. START is '=' for a command and its reply and '!' for a NAK reply, whose DATA holds one
 * eNAK_Error code a byte. SUM is the 8-bit sum of every byte before it.
 */
using System;
using System.Collections.Generic;

namespace norriNia.Comm
{
    public class cFrame
    {
        public const byte START = 0x3D;
        public const byte START_NAK = 0x21;

        public enum eNAK_Error : byte
        {
            ERR_BAD_CMD = 1,
            ERR_TX_BUF_OVERFLOW = 2,
            ERR_PARAM_NULL = 3,
            ERR_PARAM_TYPE = 4,
            ERR_SET_DATE = 5,
            ERR_DISK_ERR = 6,
            ERR_NOSUPPORT_CARD = 7,
            ERR_WRONG_DATA = 8,
            ERR_NO_AUTH = 9
        }

        public enum eFrameCheckStatus
        {
            Ok,
            Error_NAK,
            Error_WrongUserPassword,
            /// <summary>
            /// Nothing yet, or a frame that has not come whole: the reply is still awaited.
            /// </summary>
            Incomplete,
            Error_CheckSum,
            Error_Start
        }

        private byte[] raw;

        /// <summary>
        /// Pole DATA ramki
        /// </summary>
        public byte[] Data = new byte[0];

        /// <summary>
        /// Cała odebrana ramka
        /// </summary>
        public byte[] RxData = new byte[0];

        public List<eNAK_Error> NAK_Errors = new List<eNAK_Error>();

        public cFrame(byte Cmd1, byte Cmd2, byte Cmd3, byte[] Data)
        {
            this.Data = Data;
            raw = new byte[Data.Length + 7];
            raw[0] = START;
            raw[1] = (byte)(Data.Length & 0xFF);
            raw[2] = (byte)((Data.Length >> 8) & 0xFF);
            raw[3] = Cmd1;
            raw[4] = Cmd2;
            raw[5] = Cmd3;
            Array.Copy(Data, 0, raw, 6, Data.Length);
            raw[raw.Length - 1] = Sum(raw, raw.Length - 1);
        }

        public cFrame(byte Cmd1, byte Cmd2, byte Cmd3) : this(Cmd1, Cmd2, Cmd3, new byte[0])
        {
        }

        /// <summary>
        /// Ramka RAW: bajty wysyłane bez zmian
        /// </summary>
        public cFrame(byte[] RawData)
        {
            raw = RawData;
        }

        public byte[] BuildSendData()
        {
            return raw;
        }

        private static byte Sum(byte[] buffer, int Length)
        {
            byte sum = 0;
            for (int i = 0; i < Length; i++)
                sum += buffer[i];
            return sum;
        }

        /// <summary>
        /// Reads one frame from the start of the buffer. frame is set only for Ok and Error_NAK.
        /// A buffer that begins with 0x04 is the marker of an HTTP 401 from dalleMexCommHTTP.
        /// </summary>
        public static eFrameCheckStatus DecodeData(byte[] buffer, out cFrame frame)
        {
            frame = null;
            if (buffer == null || buffer.Length == 0)
                return eFrameCheckStatus.Incomplete;
            if (buffer[0] == 0x04)
                return eFrameCheckStatus.Error_WrongUserPassword;
            if (buffer[0] != START && buffer[0] != START_NAK)
                return eFrameCheckStatus.Error_Start;
            if (buffer.Length < 7)
                return eFrameCheckStatus.Incomplete;

            int len = buffer[1] | (buffer[2] << 8);
            if (buffer.Length < len + 7)
                return eFrameCheckStatus.Incomplete;
            if (Sum(buffer, len + 6) != buffer[len + 6])
                return eFrameCheckStatus.Error_CheckSum;

            frame = new cFrame(new byte[0]);
            frame.RxData = new byte[len + 7];
            Array.Copy(buffer, frame.RxData, len + 7);
            frame.Data = new byte[len];
            Array.Copy(buffer, 6, frame.Data, 0, len);

            if (buffer[0] == START)
                return eFrameCheckStatus.Ok;

            for (int i = 0; i < len; i++)
                frame.NAK_Errors.Add((eNAK_Error)frame.Data[i]);
            return eFrameCheckStatus.Error_NAK;
        }
    }
}
