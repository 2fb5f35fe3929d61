/*
 * Cloneable value that converts to and from raw bytes and display text.
 */
using System;

namespace norriNia.Data
{
    public interface IBaseData : ICloneable
    {
        void FromData(byte[] Data);
        byte[] ToData();

        string ValueText
        {
            get;
        }
    }
}
