namespace norriNia
{
    /// <summary>
    /// Polskie nazwy wartości typów wyliczeniowych
    /// </summary>
    public class enumText
    {
        public static string eTrybPracyToString(eTrybPracy TrybPracy)
        {
            switch (TrybPracy)
            {
                case eTrybPracy.TrybReczny: return "Tryb ręczny";
                case eTrybPracy.TrybAutomatyczny: return "Tryb automatyczny";
            }
            return TrybPracy.ToString();
        }
    }
}
