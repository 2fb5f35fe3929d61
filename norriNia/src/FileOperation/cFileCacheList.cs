/*
 * In-memory cache of downloaded files keyed by name. Add keeps at most one entry per name, and
 * Find hands back an entry only when its CRC8 and size still match the device's file.
 */
using System.Collections.Generic;

namespace norriNia.FileOperation
{
    public class cFileCacheList
    {
        public void Add(cFileCache fb)
        {
            // An older entry with the same name is replaced.
            if (this[fb.FileName] != null)
            {
                this._list.Remove(this[fb.FileName]);
            }
            this._list.Add(fb);
        }

        public void Clear()
        {
            this._list.Clear();

        }

        /// <summary>
        /// Only the first entry with the name is checked. If its CRC8 or size differs, it is
        /// removed as stale and null is returned.
        /// </summary>
        public cFileCache Find(string FileName, byte CRC8, int Size)
        {

            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].FileName == FileName)
                {
                    if (_list[i].CRC8 == CRC8)
                    {
                        if (_list[i].Size == Size)
                        {
                            return _list[i];
                        }
                    }
                    _list.Remove(_list[i]);
                    return null;
                }
            }

            return null;
        }
        /// <summary>
        /// First entry with exactly this name, or null.
        /// </summary>
        public cFileCache this[string FileName]
        {
            get
            {
                for (int i = 0; i < this._list.Count; i++)
                {
                    if (this._list[i].FileName == FileName)
                    {
                        return this._list[i];
                    }
                }
                return null;
            }
        }
        private List<cFileCache> _list = new List<cFileCache>();
    }

    public class cFileCache
    {
        public string FileName = "";
        public byte CRC8;
        public int Size;
        public byte[] Data;
    }
}
