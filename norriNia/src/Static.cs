using RenvaVik.Xml;

namespace norriNia
{
    public class Static
    {
        /// <summary>
        /// Must be assigned before any dalleMex is constructed.
        /// </summary>
        public static CFG.mainConfig mainConfig;
    }
}
