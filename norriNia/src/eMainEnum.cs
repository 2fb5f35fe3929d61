/*
 * Privilege levels, pump kinds and modes, input and output line indices, and archive channel
 * indices. Members without explicit values count up from the previous value, starting at zero.
 */
namespace norriNia
{
    public enum ePrivileges : short
    {
        None = 0,
        User = 1,
        Admin = 2
    };

    public enum eTypPompa : byte
    {
        Mieszajaca = 0,
        Cyrkulacyjna,
        Podlogowa
    };

    public enum eTrybPracyPompa : byte
    {
        ON = 0,
        CYKL,
        OFF
    };

    public enum eINPUT_STATE : int
    {
        IN_TERMOSTAT = 0,
        IN_TERMIK,
        IN_ALARM
    };

    /// <summary>
    /// Output indices follow declaration order from 0, so OUT_POMPA_CWU is 3 and OUT_CWU_MIESZ is
    /// 7.
    /// </summary>
    public enum eOUTPUT_STATE : int
    {
        OUT_DMUCHAWA = 0,
        OUT_PODAJNIK,
        OUT_POMPA_CO,
        OUT_POMPA_CWU,
        OUT_POMPA_MIESZ,
        OUT_POMPA_Z1,
        OUT_ZAWOR_3D,
        OUT_CWU_MIESZ
    };

    /// <summary>
    /// Archive channels are numbered 0 to 12 in declaration order, so TEMP_CO is 6.
    /// </summary>
    public enum eArchiveAnalog : int 
    {
        TEMP_Z1 = 0,
        TEMP_Wew,
        TEMP_Zew,
        TEMP_CWU,
        TEMP_Powrotu,
        TEMP_podajnika,
        TEMP_CO,
        TEMP_Spalin,
        TEMP_ZADANA_CO,
        TEMP_ZADANA_CWU,
        OBROTY_PODAJNIKA_NA_MIN,
        TEMP_ZadanaRegPok,
        TEMP_ZadanaRegPodl
    };
}
