/*
 * Command status values and the numeric command codes sent to the controller, grouped into user
 * parameters, service commands, status reads and memory or flash operations.
 */
using norriNia.Parametr;

namespace norriNia.Command
{
    /// <summary>
    /// Only New and Ok have explicit values; Error through ErrorParse follow as 2, 3, 4 and 5.
    /// </summary>
    public enum eCommandStatus : int { New = 0, Ok = 1, Error, ErrorNAK, ErrorTimeOut, ErrorParse };

    /// <summary>
    /// In the user block each Get and Set pair shares its low 16 bits and differs only in the next
    /// byte, 0x01 for Get and 0x02 for Set. For example, Get_TempZadCWU is 0x010011 and
    /// Set_TempZadCWU is 0x020011.
    /// </summary>
    public enum eCommandName : long {

		#region Parametry Użytkownika

		Get_TempZadCWU = 0x010011,
		Set_TempZadCWU = 0x020011,

		Get_PompaObiegMiesz = 0x010013,
		Set_PompaObiegMiesz = 0x020013,

		Get_ParamStatus = 0x010014,
		Set_ParamStatus = 0x020014,

		Get_Language = 0x010015,
		Set_Language = 0x020015,

		Get_TempZadObCWU = 0x01001d,
		Set_TempZadObCWU = 0x02001d,

		Get_TempZadCO = 0x010028,
		Set_TempZadCO = 0x020028,

		Get_TempZadObCO = 0x010029,
		Set_TempZadObCO = 0x020029,

		GetTrybPracy = 0x00010033,
		SetTrybPracy = 0x00020033,
		#endregion

		#region Parametry Serwisowe

		/// <summary>
		/// Service codes share the 0x05 prefix and run consecutively, with gaps at 0x10, 0x11, 0x16
		/// and 0x17.
		/// </summary>
		CMD_CFG_RESET_NOACK = 0x050000,

		CMD_CFG_RESET = 0x050001,

		CMD_CFG_VERSION = 0x050002,

		CMD_CFG_APP_NAME = 0x050003,

		CMD_CFG_COMPILE_DATE = 0x050004,

		CMD_CFG_GET_DATE = 0x050005,

		CMD_CFG_SET_DATE = 0x050006,

		CMD_CFG_READ_SERWIS_PARAM = 0x050007,

		CMD_CFG_SAVE_SERWIS_PARAM = 0x050008,

		CMD_CFG_ACK_ALARM = 0x050009,

		CMD_CFG_VERSION_PC = 0x05000A,

		CMD_SET_DMUCHAWA_ONOFF = 0x05000B,

		CMD_SET_PODAJNIK_ONOFF = 0x05000C,

		CMD_SET_POMPACO_ONOFF = 0x05000D,

		CMD_SET_POMPACWU_ONOFF = 0x05000E,

		CMD_SET_POMPAMIESZ_ONOFF = 0x05000F,

		CMD_ETH_INIT = 0x050012,

		CMD_RESTORE_FACTORY_PARAM = 0x050013,

		CMD_CFG_VERSION_WWW = 0x050014,

		CMD_SET_REMOTE_TIMEOUT = 0x050015,

		CMD_CFG_RESET_CZAS_PRACY_PODAJNIKA = 0x050018,

		CMD_FACTORY_RESET = 0x050019,
		#endregion

		#region Pobranie stanu listy wyjsc

		GetStatus = 0x060000,

		GetPrivileges = 0x060003,
		#endregion

		#region Wgrywanie PAMIECI / FLASH
		//Status pamieci
		Disk_Status = 0x100000,

		//Pobirnai wszystkich danych wieloblokowych
		Disk_GetFile = 0x100001,

		//Pobranie info o pliku
		Disk_GetFileInfo = 0x100002,

		//Formataowanie
		Disk_Format = 0x100003,

		//Pobranie CRC
		Disk_GetFileCRC = 0x100004
		#endregion
	}
}
