using System;

namespace norriNia.Data
{
    [Serializable]
    public class data_File_Get : cBaseData
    {
        /// <summary>
        /// Nazwa pliku w którym znajduje się w wybrany obszar na który wkazuje StartIndex 
        /// (maksymalnie CommandMaxDataLength)
        /// 
        /// </summary>
        public String Name = "/file.ext";

        /// <summary>
        /// Index danych w pliku od którego nalezy zaczynac kopiowanie.
        /// (wskazuje w którym momencie odczytu ma urzadzenie zaczac dane z wbranego pliku, wliczjac w to nagłowki i suma crc)
        /// </summary>
        public Int64 StartIndex = 0;

        /// <summary>
        /// Ilosc danych do wyslania od wskazanego StartIndex.
        /// powinno byc wielkoscia możliwa do przechowania w strukturze z bufora.
        /// (wskazuje na ilosc danych jaka ma wygenerowac urzadzenie , spodziewana do odbioru.)
        /// </summary>
        public Int64 Count = 512;

        /// <summary>
        /// Dane , które zostaną skopiowane do bufora, po wygenerowaniu 
        /// .zaczynajac od indexu wybranego w Index.
        /// 
        /// (wskazuje ile dokaldnie danych urzadzenie przydzieliło do przkazania w przywolanej strukturze zwrotnej)
        /// </summary>
        public byte[] Data = new byte[512];
    }
}
