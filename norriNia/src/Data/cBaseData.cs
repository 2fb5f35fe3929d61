/*
 * Helpers shared by data payloads: turning text into bytes and slicing byte arrays.
 */
using System;
using System.Collections.Generic;
namespace norriNia.Data
{
    public class cBaseData
    {
        /// <summary>
        /// Each char keeps only its low 8 bits, for example 'A' gives 0x41. EndNull appends a zero
        /// terminator.
        /// </summary>
        protected void StringToByte(ref List<Byte> b, String text, bool EndNull)
        {
            for (int i = 0; i < text.Length; i++)
            {
                b.Add((Byte)text[i]);
            }
            if (EndNull)
            {
                b.Add((Byte)0);
            }
        }

        /// <summary>
        /// Copies Length bytes starting at index. It throws when the range runs past data.
        /// </summary>
        public static byte[] Cut(byte[] data, int index, int Length)
	    {
		    byte[] ret=new byte[Length];
		    for(int i=0;i<Length;i++)
		    {
			    ret[i]=data[index+i];
		    }
		    return ret;	
	    }
    }
}
