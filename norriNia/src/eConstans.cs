/*
 * Controller status codes, alarm numbers, connection results, log levels and operating-mode
 * selectors, each with an explicit underlying type.
 */
using System;

namespace norriNia
{
    public enum eStatus : ushort
    {
        ST_TRYB_AUTO = 0,
        ST_POWER_ON = 1,
        ST_NOWY_ZASYP = 2
    }

    /// <summary>
    /// Alarms count up from 0 to AL_PUSTY_ZASOBNIK at 16. AL_USZK_CZ_PODL jumps to 19, so 17 and 18
    /// are not assigned and AL_WYSOKA_TEMP_PODAJNIKA is 20.
    /// </summary>
    public enum eAlarmy : UInt16
    {
        AL_TERMIK_CO = 0,
        AL_TEMP_CO_90_DEG,
        AL_USZK_CZ_CO,
        AL_USZK_CZ_SPALIN,
        AL_USZK_CZ_CWU,
        AL_USZK_CZ_POWR,
        AL_USZK_CZ_WEW,
        AL_USZK_CZ_ZEW,
        AL_USZK_CZ_POD,
        AL_MAX_TEMP_POD,
        AL_WYGASZENIE_KOTLA,
        AL_ZABRUDZENIE_KOTLA,
        AL_BLAD_PAMIECI_EEPROM,
        AL_WYSOKA_TEMP_SPALIN,
        AL_KONFLIKT_ADRESOW_IP,
        AL_ALARM_ZEWNETRZNY,
        AL_PUSTY_ZASOBNIK,
        AL_USZK_CZ_PODL = 19,
        AL_WYSOKA_TEMP_PODAJNIKA,
    };

    /// <summary>
    /// The failure codes sit at 254 and 255, apart from the low success values.
    /// </summary>
    public enum eConnectionStatus : int
    {
        Ok = 0,
        FlashMode = 1,
        ErrorLoginPassword = 254,
        NotConnect = 255,
    };

    /// <summary>
    /// This is the level type carried by cUpgradeWWW.LogEventArgs.
    /// </summary>
    public enum eLogType : int
    {
        Info = 0,
        Warring = 1,
        Error = 2,
        DataSend = 3,
        DataRcv = 4
    }

    public enum eTrybPracy : short
    {
        TrybReczny = 0,
        TrybAutomatyczny = 1
    }

    public enum eRegulatorKotla : short
    {
        CO = 0,
        Pogodowy = 1
    }

    public enum eRegulatorWew : short
    {
        OFF = 0,
        RegPokojowy = 1,
        Termostat = 2
    }

    public enum eTempND : short
    {
        TempNocna = 0,
        TempDzienna = 1
    }

    public enum eTrybPracyCWU : short
    {
        Normalna = 0,
        Priorytet = 1,
        Lato = 2,
        AutoLatoTemp = 3,
        AutoLatoProg = 4,
        Off = 5
    }
}
