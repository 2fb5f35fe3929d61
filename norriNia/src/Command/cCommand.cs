/*
 * Defines the command object exchanged with the controller and a static registry that maps three
 * command bytes to the data types it sends and receives. The registry is filled once, when the
 * class is first used. It holds an entry for (0,0,0), four read/write/service-read/service-write
 * entries per standard parameter code, and then the system, status and memory-card commands.
 * AddCommandToList can append more entries later. GetCmd looks up an entry and returns a new
 * cCommand with new send and receive data objects; callers fill SndData, call BuildSendFrame to
 * get a cFrame, and pass the reply frame to ParseRxFrame, which keeps the raw bytes and decodes
 * the payload into RcvData. Commands built from a byte array skip the registry and send those
 * bytes as a whole frame.
 */
using System;
using System.Collections.Generic;
using norriNia.Comm;
using norriNia.Data;
using System.Windows.Forms;

namespace norriNia.Command
{
    /// <summary>
    /// Podstawowy obiekt komendy używanej w ramkach przychodzących oraz wychodzących.
    /// </summary>
    public class cCommand : ICloneable
    {
        /// <summary>
        /// Definicja wszystkich komend sterownika
        /// </summary>
        private static cDefCommandList AllDefCommandList = new cDefCommandList();

        #region NOT - opisane (funkcje statyczne)

        /// <summary>
        /// Maps each of the nine listed NAK codes to a Polish message. Any other value falls out of
        /// the switch and gets null, so callers that show or join the result must handle null.
        /// </summary>
        public static string NakErrorToString(cFrame.eNAK_Error nak)
        {
            switch (nak)
            {
                case cFrame.eNAK_Error.ERR_BAD_CMD: return "Nieobsługiwana komenda";
                case cFrame.eNAK_Error.ERR_TX_BUF_OVERFLOW: return "Przekroczono bufor nadawczy";
                case cFrame.eNAK_Error.ERR_PARAM_NULL: return "Wskaźnik pokazujący na parametr jest NULLem";
                case cFrame.eNAK_Error.ERR_PARAM_TYPE: return "Nieobsługiwany typ parametru";
                case cFrame.eNAK_Error.ERR_SET_DATE: return "Błąd podczas ustawiania daty i czasu w sterowniku";
                case cFrame.eNAK_Error.ERR_DISK_ERR: return "Błąd dostepu do karty SD";
                case cFrame.eNAK_Error.ERR_NOSUPPORT_CARD: return "Karta nie jest obsługiwana przez płytę główną";
                case cFrame.eNAK_Error.ERR_WRONG_DATA: return "Bład w polu DATA";
                case cFrame.eNAK_Error.ERR_NO_AUTH: return "Brak dostepu do tego parametru (Autoryzacja)";
            }
            return null;
        }

        /// <summary>
        /// Converts codes in list order, one output entry per input entry, duplicates included.
        /// Codes without a message produce null entries, and a null list throws when Count is read.
        /// </summary>
        public static List<string> ListNakErrorsToSrting(List<cFrame.eNAK_Error> nak)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < nak.Count; i++)
            {
                list.Add(NakErrorToString(nak[i]));
            }
            return list;
        }

        /// <summary>
        /// Dodaje definicję komendy do listy dostępnych komend.
        /// Definicja wykorzystywana jest do tworzenia obiektu komendy.
        /// Przy definiowaniu komendy definiowane są ilości możliwych do wysłania i otrzymania danych
        /// </summary>
        /// <param name="cid">Obiekt CID, pozwalający zidentyfikować komendę</param>
        /// <param name="SendData">Typ danych wysyłanych</param>
        /// <param name="RcvData">Typ danych odbieranych</param>
        public static void AddCommandToList(CId cid, Type SendData, Type RcvData)
        {
            // Entries are appended after all built-in ones with the default timeout, and nothing
            // checks for duplicates. GetCMD returns the first match, so a cid that is already
            // registered keeps its earlier definition. The types are only instantiated, and so
            // only checked, when GetCmd builds a command.
            AllDefCommandList.Add(cid, SendData, RcvData, "<brak nazwy>");
        }

        /// <summary>
        /// The given Name becomes cCommand.Name, and therefore ToString, of every command later
        /// created from this entry.
        /// </summary>
        public static void AddCommandToList(CId cid, Type SendData, Type RcvData, string Name)
        {
            AllDefCommandList.Add(cid, SendData, RcvData, Name);
        }

        /// <summary>
        /// Pobiera obiekt komendy na podstawie wartości zawartych w ramce.
        /// Pozwala uzyskać informację o ilości danych odbieranych. Jest wykorzystywana
        /// podczas parsowania ramek przychodzących ze sterownika.
        /// </summary>
        /// <param name="Cmd1">Numer grupy komendy</param>
        /// <param name="Cmd2">Numer pod-grupy komendy</param>
        /// <param name="Cmd3">Numer komendy</param>
        public static cCommand GetCmd(byte Cmd1, byte Cmd2, byte Cmd3)
        {
            // Builds a CId from the three bytes and scans the registry. Returns null when nothing
            // matches, for example bytes 1,0,0x14, because code 0x14 is skipped in the standard
            // list unless it is added later.
            return AllDefCommandList.GetCMD(new CId(Cmd1, Cmd2, Cmd3));
        }

        public static cCommand GetCmd(eCommandName CommandName)
        {
            // Resolves the enum through CId.FromCmdName and then does the same lookup; the result
            // is null if that CId is not registered.
            return GetCmd(CId.FromCmdName(CommandName));
        }

        public static cCommand GetCmd(eCommandName CommandName, IBaseData SendData)
        {
            // Goes through the type-checked overload below, so the enum value's registered send
            // type must match exactly.
            return GetCmd(CId.FromCmdName(CommandName), SendData);
        }

        public static cCommand GetCmd(CId cid)
        {
            return AllDefCommandList.GetCMD(cid);
        }

        public static cCommand GetCmd(CId cid, IBaseData SendData)
        {
            // Always starts from a new command whose SndData is a default instance of the
            // registered send type. That instance is used only for the type comparison.
            cCommand cmd = GetCmd(cid);
            if (cmd != null)
            {
                // The check requires the exact runtime type; a subclass is rejected too. Example:
                // (2,0,0x11) is registered with data_P_short, so passing a data_P_double throws,
                // with both type names in the message. When an entry is found, SendData must not
                // be null, because GetType is called on it.
                if (cmd.SndData.GetType() != SendData.GetType()) throw new System.Exception("Komenda akceptuje tylko dane typu: "
                    + cmd.SndData.GetType().ToString() + ", a podany typ to: " + SendData.GetType().ToString() + " !");
                // The caller's object itself is stored, so changing it before BuildSendFrame
                // changes what is sent. When no entry matches, null is returned and SendData is
                // never inspected.
                cmd.SndData = SendData;
            }
            return cmd;
        }
        #endregion

        #region NOT - opisane (dane tylko do odczytu)
        /// <summary>
        /// Grupa komendy
        /// </summary>
        private byte _Cmd1;

        /// <summary>
        /// Podgrupa komendy
        /// </summary>
        private byte _Cmd2;

        /// <summary>
        /// Właściwa komenda
        /// </summary>
        private byte _Cmd3;

        /// <summary>
        /// Grupa komendy
        /// </summary>
        public byte Cmd1
        {
            get { return _Cmd1; }
        }

        /// <summary>
        /// Podgrupa komendy
        /// </summary>
        public byte Cmd2
        {
            get { return _Cmd2; }
        }

        /// <summary>
        /// Właściwa komenda
        /// </summary>
        public byte Cmd3
        {
            get { return _Cmd3; }
        }

        public CId Cid
        {
            // A new CId is built from the three bytes on each read. For commands made from raw
            // bytes, all three are zero.
            get { return new CId(_Cmd1, _Cmd2, _Cmd3); }
        }

        public eCommandName CommandName
        {
            get { return Cid.GetCommandName(); }
        }
        #endregion

        #region NOT - opisane (dane bez rozróżnienia na odczyt i zapis)
        /// <summary>
        /// Status wykonania komendy
        /// </summary>
        public eCommandStatus Status;

        /// <summary>
        /// Set to data_Empty by the byte constructor and replaced by the registered type in GetCmd.
        /// BuildSendFrame serializes it with ToData when it is not null. It stays null for raw-byte
        /// commands, whose frame ignores it anyway.
        /// </summary>
        public IBaseData SndData;

        /// <summary>
        /// ParseRxFrame fills this object in place through FromData. It is null for raw-byte
        /// commands, so their reply is only available through RxRawData.
        /// </summary>
        public IBaseData RcvData;
        #endregion

        /// <summary>
        /// Błąd NAK otrzymany w odpowiedzi na komendę
        /// </summary>
        public List<cFrame.eNAK_Error> NAKError;

        /// <summary>
        /// Surowa ramka w przypadku wysyłania/odbierania komendy RAW
        /// </summary>
        private byte[] rawCmd = new byte[0];

        /// <summary>
        /// Returns the array stored by the last ParseRxFrame, or an empty array before any reply.
        /// The same array is handed out each time, not a copy.
        /// </summary>
        public byte[] RxRawData
        {
            get { return rawRxData; }
        }

        public string NakErrorsString
        {
            get
            {
                // Messages are joined with ", ". Example: ERR_BAD_CMD followed by ERR_DISK_ERR
                // gives "Nieobsługiwana komenda, Błąd dostepu do karty SD". A null or empty list
                // gives an empty string. A code without a message adds no text, since appending
                // null to a string adds nothing, but the separator before it stays.
                string str = "";
                if (NAKError != null)
                {
                    for (int i = 0; i < NAKError.Count; i++)
                    {
                        if (i != 0) str += ", ";
                        str += cCommand.NakErrorToString(NAKError[i]);
                    }
                }
                return str;
            }
        }

        /// <summary>
        /// Starts as an empty array so RxRawData has a value before any frame is parsed.
        /// </summary>
        private byte[] rawRxData = new byte[0];

        /// <summary>
        /// Nazwa komendy
        /// </summary>
        public string Name = "<brak nazwy>";

        /// <summary>
        /// Identyfikator komendy - tekst
        /// </summary>
        public string ID = "";

        /// <summary>
        /// TimeOut odczytu ramki dla tej komendy
        /// </summary>
        public int TimeOut;

        /// <summary>
        /// Caller-owned slot that nothing in this class reads except Clone.
        /// </summary>
        public object Tag;

        /// <summary>
        /// Tworzy komendę z danych bajtowych. Używane przez komendę RAW
        /// </summary>
        /// <param name="RawData"></param>
        public cCommand(byte[] RawData)
        {
            // Leaves the three command bytes at zero and both data fields null. A non-empty array
            // makes BuildSendFrame send it as the whole frame.
            rawCmd = RawData;
        }

        /// <summary>
        /// Kontruktor obiektu komendy. Ustawia komendę nadawczą i odbiorczą
        /// </summary>
        /// <param name="Cmd1">Grupa komendy</param>
        /// <param name="Cmd2">Podgrupa komendy</param>
        /// <param name="Cmd3">Właściwa komenda</param>
        public cCommand(byte Cmd1, byte Cmd2, byte Cmd3)
        {
            // Both data fields default to data_Empty so a command with no payload can build and
            // parse frames. Registry commands have them replaced by their registered types right
            // after construction.
            _Cmd1 = Cmd1;
            _Cmd2 = Cmd2;
            _Cmd3 = Cmd3;
            SndData = new data_Empty();
            RcvData = new data_Empty();
        }

        /// <summary>
        /// Buduje ramkę do wysłania przez danie numerów komendy i danych nadawczych
        /// </summary>
        public cFrame BuildSendFrame()
        {
            cFrame sframe;
            // The raw path wins whenever rawCmd has bytes; the command bytes and SndData are then
            // ignored. An empty raw array falls through to the else branch, where SndData is null,
            // giving a frame for bytes 0,0,0 with no data.
            if (rawCmd.Length > 0) sframe = new cFrame(rawCmd);
            else
            {
                // The payload comes from SndData.ToData. The null branch uses cFrame's constructor
                // that takes only the command bytes.
                if (SndData != null)
                    sframe = new cFrame(this.Cmd1, this.Cmd2, this.Cmd3, SndData.ToData());
                else sframe = new cFrame(this.Cmd1, this.Cmd2, this.Cmd3);
            }
            return sframe;
        }

        /// <summary>
        /// Sprawdza czy obiekt zawiera numery passujące do podanych
        /// </summary>
        public bool IsCmd(byte Cmd1, byte Cmd2, byte Cmd3)
        {
            // True only when all three bytes match. A write command (2,0,0x11) does not match
            // reply bytes 1,0,0x11, so reads and writes of the same parameter are kept apart.
            return ((_Cmd1 == Cmd1) && (_Cmd2 == Cmd2) && (_Cmd3 == Cmd3));
        }

        /// <summary>
        /// Parsuje odebrane dane z ramki z sterownika i uzupełnia odebrane dane
        /// </summary>
        /// <param name="Frame">Odebrana ramka z danymi</param>
        public virtual void ParseRxFrame(cFrame Frame)
        {
            // Raw bytes are stored before decoding, so they are kept even when RcvData is null or
            // FromData throws. The method is virtual, so subclasses can replace the decoding.
            rawRxData = Frame.RxData;
            // The existing RcvData object is filled in place rather than replaced, so references
            // taken earlier see the new values.
            if (RcvData != null) RcvData.FromData(Frame.Data);
        }

        public override string ToString()
        {
            // Formatting a command as text shows its registered name, such as "Zapis: Temperatura
            // zadana CWU".
            return Name;
        }

        public object Clone()
        {
            // Clone copies the three command bytes, both data objects, Name, TimeOut and Tag. ID,
            // Status, NAKError and the raw buffers fall back to their defaults, and it throws if
            // SndData or RcvData is null.
            return new cCommand(this.Cmd1, this.Cmd2, this.Cmd3) { SndData = (IBaseData)this.SndData.Clone(), RcvData = (IBaseData)this.RcvData.Clone(), Name = this.Name, TimeOut = this.TimeOut, Tag = this.Tag };
        }

        /// <summary>
        /// Ordered list of definitions that stores types rather than data instances. Each lookup is
        /// a linear scan that returns the first match, and every GetCmd call gets its own data
        /// objects.
        /// </summary>
        private class cDefCommandList
        {
            private List<cDefCMD> list = new List<cDefCMD>();

            public cDefCommandList()
            {
                // Added first, with empty send and receive data, so bytes 0,0,0 resolve to a
                // command named "Błędna komenda" with no payload.
                list.Add(new cDefCMD(new CId(0, 0, 0), typeof(data_Empty), typeof(data_Empty), "Błędna komenda"));

                //Podstawowe komendy
                AddStandard(0x00, typeof(data_P_double), "Offset czujnika temp. Z1");
                // Each AddStandard call registers four commands for one parameter code. Codes
                // 0x14, 0x2A–0x2C and 0x30–0x31 are not registered here. Calls with an empty name
                // still get a prefix, giving names such as "Odczyt: ".
                AddStandard(0x01, typeof(data_P_double), "Offset czujnika temp. Wewnętrznej");
                AddStandard(0x02, typeof(data_P_double), "Offset czujnika temp. Zewnętrznej");
                AddStandard(0x03, typeof(data_P_double), "Offset czujnika temp. CWU");
                AddStandard(0x04, typeof(data_P_double), "Offset czujnika temp. Powrotu");
                AddStandard(0x05, typeof(data_P_double), "Offset czujnika temp. podajnika");
                AddStandard(0x06, typeof(data_P_double), "Offset czujnika temp. CO");
                AddStandard(0x07, typeof(data_P_double), "Offset czujnika temp. Spalin");
                AddStandard(0x08, typeof(data_P_short), "Moc dmuchawy w trybie ręcznym");
                AddStandard(0x09, typeof(data_P_short), "Moc dmuchawy w podtrzymaniu");
                AddStandard(0x0A, typeof(data_P_short), "Czas pracy podajnika w podtrzymaniu");
                AddStandard(0x0B, typeof(data_P_short), "Czas krótkiej przerwy podajnika w podtrzymaniu");
                AddStandard(0x0C, typeof(data_P_short), "Ilość powtórzeń pracy cyklicznej w podtrzymaniu");
                AddStandard(0x0D, typeof(data_P_short), "Czas postoju podajnika w podtrzymaniu");
                AddStandard(0x0E, typeof(data_P_short), "Max. temp. podajnika");
                AddStandard(0x0F, typeof(data_P_short), "Czas obrotu podajnika");
                AddStandard(0x10, typeof(data_TrybPracyCWU), "Wybór trybu pracy CWU");
                AddStandard(0x11, typeof(data_P_short), "Temperatura zadana CWU");
                AddStandard(0x12, typeof(data_P_double), "Histereza temperatury CWU");
                AddStandard(0x13, typeof(data_Pompa), "Aktywacja pompy mieszającej/obiegowej");
                AddStandard(0x15, typeof(data_P_short), "Język");
                AddStandard(0x16, typeof(data_P_short), "Czas pracy pompy obiegowej CWU");
                AddStandard(0x17, typeof(data_P_short), "Czas postoju pompy obiegowej CWU");
                AddStandard(0x18, typeof(data_P_Regulator), "Tygodniowy programator temp CO – tablica tygodniowa");
                AddStandard(0x19, typeof(data_P_Regulator), "Tygodniowy programator temp CWU – tablica tygodniowa");
                AddStandard(0x1A, typeof(data_P_Regulator), "Tygodniowy programator pogodowy CO – tablica tygodniowa");
                AddStandard(0x1B, typeof(data_P_Regulator), "Tygodniowy programator pokojowy – tablica tygodniowa");
                AddStandard(0x1C, typeof(data_P_Regulator), "Tygodniowy programator pompy obiegowej – tablica tygodniowa");
                AddStandard(0x1D, typeof(data_P_short), "Tygodniowy programator temp CWU – temp. obniżona");
                AddStandard(0x1E, typeof(data_P_short), "Tygodniowy programator pogodowy CO – temp. CO dla -20°C");
                AddStandard(0x1F, typeof(data_P_short), "Tygodniowy programator pogodowy CO – temp. CO dla -5°C");
                AddStandard(0x20, typeof(data_P_double), "Tygodniowy programator pokojowy – temp. Dzienna");
                AddStandard(0x21, typeof(data_P_double), "Tygodniowy programator pokojowy – temp. Nocna");
                AddStandard(0x22, typeof(data_P_bool), "Aktywacja sanityzacji");
                AddStandard(0x23, typeof(data_P_short), "Czas trwania sanityzacji");
                AddStandard(0x24, typeof(data_P_short), "Dzień tygodnia wykonania sanityzacji");
                AddStandard(0x25, typeof(data_P_short), "Godzina wykonania sanityzacji");
                AddStandard(0x26, typeof(data_P_short), "Minimalna temperatura CO");
                AddStandard(0x27, typeof(data_P_short), "Maksymalna temperatura CO");
                AddStandard(0x28, typeof(data_P_short), "Temperatura zadana CO");
                AddStandard(0x29, typeof(data_P_short), "Temperatura obniżona CO");
                AddStandard(0x2D, typeof(data_P_IP), "Adres IP");
                AddStandard(0x2E, typeof(data_P_IP), "Maska");
                AddStandard(0x2F, typeof(data_P_IP), "Brama");
                AddStandard(0x32, typeof(data_RegulatorKotla), "Regulator temp kotła");
                AddStandard(0x33, typeof(data_TrybPracy), "Tryb pracy");
                AddStandard(0x34, typeof(data_TabShort), "");
                AddStandard(0x35, typeof(data_P_short), "");
                AddStandard(0x36, typeof(data_P_short), "");
                AddStandard(0x37, typeof(data_P_short), "");
                AddStandard(0x38, typeof(data_P_short), "");
                AddStandard(0x39, typeof(data_P_short), "");
                AddStandard(0x3A, typeof(data_P_short), "");
                AddStandard(0x3B, typeof(data_P_short), "");
                AddStandard(0x3C, typeof(data_P_short), "");
                AddStandard(0x3D, typeof(data_P_short), "");
                AddStandard(0x3E, typeof(data_P_short), "");
                AddStandard(0x3F, typeof(data_P_short), "");
                AddStandard(0x40, typeof(data_P_short), "");
                AddStandard(0x41, typeof(data_P_short), "");                      //0x41
                AddStandard(0x42, typeof(data_MacAddress), "MAC Addres");         //0x42
                AddStandard(0x43, typeof(data_Credentials), "Login i hasło RO");  //0x43
                AddStandard(0x44, typeof(data_Credentials), "Login i hasło RW");  //0x44
                AddStandard(0x45, typeof(data_TrybPracyPompa), "Pompa CO - Tryb pracy pompy CO");
                AddStandard(0x46, typeof(data_P_short), "Pompa CO - Czas Pracy pompy CO");
                AddStandard(0x47, typeof(data_P_short), "Pompa CO - Czas Postoju pompy CO"); //0x47
                AddStandard(0x48, typeof(data_P_short), "Internet - Port dla zdalnego serwera"); //0x48
                AddStandard(0x49, typeof(data_DeviceId), "Internet - ID");  //0x49
                AddStandard(0x4A, typeof(data_P_bool), "Internet - Aktywacja serwera zdalnego");
                AddStandard(0x4B, typeof(data_P_IP), "Internet - Adres IP serwera zdalnego"); //0x4B
                AddStandard(0x4C, typeof(data_P_bool), "PompaCWU - AutoTrybLato");
                AddStandard(0x4D, typeof(data_P_short), "PompaCWU - TempZewn_TrybLato"); //0x4D
                AddStandard(0x4E, typeof(data_RegulatorWew), "Regulator temperatury wewnętrznej");
                AddStandard(0x4F, typeof(data_P_short), "Czas pracy podajnika do opróżnienia zasobnika"); //0x4F
                AddStandard(0x50, typeof(data_P_double), "Reg.pokojowy - Histereza");
                AddStandard(0x51, typeof(data_P_double), "Pompa CWU - Histereza Auto-Lato"); //0x51
                AddStandard(0x52, typeof(data_P_short), "Praca podajnika w grzaniu");
                AddStandard(0x53, typeof(data_P_Regulator), "Reg.podłogówki - tablica tygodniowa"); //0x53
                AddStandard(0x54, typeof(data_P_double), "Reg.podłogówki - temp.dzienna");
                AddStandard(0x55, typeof(data_P_double), "Reg.podłogówki - temp.nocna"); //0x55
                AddStandard(0x56, typeof(data_P_double), "Reg.podłogówki - histereza");
                AddStandard(0x57, typeof(data_P_Regulator), "Reg.podłogówki - tablica tygodniowa"); //0x57
                AddStandard(0x58, typeof(data_P_short), "Pompa CWU - funkcja wyjścia mocy");
                AddStandard(0x59, typeof(data_P_short), "Alarm - Czas opóźnienia"); //0x59
                AddStandard(0x5A, typeof(data_P_bool), "Alarm - Inwersja wejścia");
                AddStandard(0x5B, typeof(data_P_bool), "Alarm - Zatrzymanie sterownika"); //0x5B
                AddStandard(0x5C, typeof(data_P_short), "Kocioł - Typ");
                AddStandard(0x5D, typeof(data_P_bool), "Pompa Mieszająca - Niezależna praca od pompy CO"); //0x5D
                AddStandard(0x5E, typeof(data_P_short), "Dmuchawa - korekta w grzaniu");
                AddStandard(0x5F, typeof(data_P_short), "FAT - Okres rejestracji: 0=60sek, 1=30sek, 2=20sek, 3=10sek"); //0x5F

                //#################################################################################################
                //Komendy systemowe

                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_RESET_NOACK), typeof(data_Empty), typeof(data_Empty), "Reset sterownika - bez odpowiedzi"));
                // System commands take their bytes from CId.FromCmdName rather than literals. If
                // that resolves to a cid added earlier in this list, the earlier entry is the one
                // GetCMD returns.
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_RESET), typeof(data_Empty), typeof(data_Empty), "Reset sterownika"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_VERSION), typeof(data_Empty), typeof(data_P_string), "Wersja softu"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_APP_NAME), typeof(data_Empty), typeof(data_P_string), "Nazwa aplikacji"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_COMPILE_DATE), typeof(data_Empty), typeof(data_P_string), "Data i czas kompilacji"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_GET_DATE), typeof(data_Empty), typeof(data_P_TimeDate), "Odczyt daty i czasu ze sterownika"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_SET_DATE), typeof(data_P_TimeDate), typeof(data_Empty), "Zapis daty i czasu do sterownika"));
                // This command and the next use a timeout of 5000; every other entry here keeps
                // the default 2000 from cDefCMD.
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_READ_SERWIS_PARAM), typeof(data_Empty), typeof(data_Empty), 5000, "Powrót do ustawień serwisowych"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_SAVE_SERWIS_PARAM), typeof(data_Empty), typeof(data_Empty), 5000, "Zapis ustawień serwisowych"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_ACK_ALARM), typeof(data_Empty), typeof(data_Empty), "Kasowanie alarmu"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_VERSION_PC), typeof(data_Empty), typeof(data_P_string), "Minimalna wersja PC"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_VERSION_WWW), typeof(data_Empty), typeof(data_P_string), "Minimalna wersja WWW"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_SET_DMUCHAWA_ONOFF), typeof(data_P_bool), typeof(data_Empty), "Ustawienie stanu dmuchawy w trybie ręcznym"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_SET_PODAJNIK_ONOFF), typeof(data_P_bool), typeof(data_Empty), "Ustawienie stanu podajnika w trybie ręcznym"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_SET_POMPACO_ONOFF), typeof(data_P_bool), typeof(data_Empty), "Ustawienie stanu pompy CO w trybie ręcznym"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_SET_POMPACWU_ONOFF), typeof(data_P_bool), typeof(data_Empty), "Ustawienie stanu pompy CWU w trybie ręcznym"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_SET_POMPAMIESZ_ONOFF), typeof(data_P_bool), typeof(data_Empty), "Ustawienie stanu pompy mieszającej w trybie ręcznym"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_ETH_INIT), typeof(data_Empty), typeof(data_Empty), "Restart interfejsu ETH"));
                // Sends a single-byte payload and expects an empty reply; the next entry has the
                // same shape.
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_RESTORE_FACTORY_PARAM), typeof(data_P_OneByte), typeof(data_Empty), "Przywróć ustawienia fabryczne"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_SET_REMOTE_TIMEOUT), typeof(data_P_OneByte), typeof(data_Empty), "TimeOut dla połączeń zdalnych"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_CFG_RESET_CZAS_PRACY_PODAJNIKA), typeof(data_Empty), typeof(data_Empty), "Reset czasu podajnika"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.CMD_FACTORY_RESET), typeof(data_Empty), typeof(data_Empty), "Reset fabryczny"));

                //Status
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.GetStatus), typeof(data_Empty), typeof(data_Status), "Status"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.GetPrivileges), typeof(data_Empty), typeof(data_Privileges), "Uprawnienia"));


                //Praca z karą MMC
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.Disk_Status), typeof(data_Empty), typeof(data_DiskStatus), "Status karty MMC"));
                // The file request sends and receives the same data type. Its explicit timeout
                // equals the default.
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.Disk_GetFile), typeof(data_DiskFile), typeof(data_DiskFile), 2000, "Pobieranie pliku"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.Disk_GetFileInfo), typeof(data_DiskFileName), typeof(data_DiskFileInfo), "Pobieranie informacji pliku"));
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.Disk_Format), typeof(data_Format), typeof(data_Empty), "Formatowanie karty pamięci"));
                // Sends a file name and receives the file's CRC as data_DiskFileCRC.
                list.Add(new cDefCMD(CId.FromCmdName(eCommandName.Disk_GetFileCRC), typeof(data_DiskFileName), typeof(data_DiskFileCRC), "Pobieranie CRC8 pliku"));
            }

            public void Add(CId cid, Type SendData, Type RcvData, string Name)
            {
                // Appends with the default timeout and does not check for an existing cid.
                list.Add(new cDefCMD(cid, SendData, RcvData, Name));
            }

            /// <summary>
            /// Dodaje standardowe komendy odczytu i zapisu (również serwisowe) z wykorzystaniem generycznego typu parametru
            /// </summary>
            /// <param name="Cmd">Komenda</param>
            /// <param name="Data">Typ parametru</param>
            /// <param name="Nazwa">Nazwa komendy</param>
            public void AddStandard(byte Cmd, Type Data, string Nazwa)
            {
                // The prefix order matches group bytes 1 to 4. Reads send nothing and receive
                // Data; writes send Data and receive nothing. Example with 0x12 and data_P_double:
                // (1,0,0x12) "Odczyt: Histereza temperatury CWU" receives a data_P_double, and
                // (4,0,0x12) "Zapis serwis: Histereza temperatury CWU" sends one.
                string[] prefix = new string[] { "Odczyt", "Zapis", "Odczyt serwis", "Zapis serwis" };
                list.Add(new cDefCMD(new CId(1, 0, Cmd), typeof(data_Empty), Data, prefix[0] + ": " + Nazwa));
                list.Add(new cDefCMD(new CId(2, 0, Cmd), Data, typeof(data_Empty), prefix[1] + ": " + Nazwa));
                list.Add(new cDefCMD(new CId(3, 0, Cmd), typeof(data_Empty), Data, prefix[2] + ": " + Nazwa));
                list.Add(new cDefCMD(new CId(4, 0, Cmd), Data, typeof(data_Empty), prefix[3] + ": " + Nazwa));
            }

            public cCommand GetCMD(CId cid)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Compares with the CId == operator and stops at the first hit, building a new
                    // command from it. Returns null when no entry matches.
                    if (list[i].cid == cid) return list[i].GetCmd();
                }
                return null;
            }


            /// <summary>
            /// One registry entry: the cid, the send and receive data types, a display name, and a
            /// timeout that is 2000 unless the five-argument constructor sets it.
            /// </summary>
            public class cDefCMD
            {
                public CId cid;
                public Type SendData;
                public Type RcvData;
                private string _Name = "<brak nazwy>";
                public int TimeOut = 2000;

                public cDefCMD(CId cid, Type SendData, Type RcvData, string Name)
                {
                    this.cid = cid;
                    this.SendData = SendData;
                    this.RcvData = RcvData;
                    this._Name = Name;
                }

                public cDefCMD(CId cid, Type SendData, Type RcvData, int TimeOut, string Name)
                {
                    this.cid = cid;
                    this.SendData = SendData;
                    this.RcvData = RcvData;
                    this.TimeOut = TimeOut;
                    this._Name = Name;
                }

                public IBaseData GetNewSendData()
                {
                    // Activator.CreateInstance needs a parameterless constructor, and the cast
                    // throws InvalidCastException if the type does not implement IBaseData. Each
                    // call returns a new object.
                    return (IBaseData)Activator.CreateInstance(SendData);
                }

                public IBaseData GetNewRcvData()
                {
                    return (IBaseData)Activator.CreateInstance(RcvData);
                }

                public cCommand GetCmd()
                {
                    // Copies the timeout and name and creates new send and receive objects, so
                    // commands made from the same definition share no data.
                    return new cCommand(cid.Cmd1, cid.Cmd2, cid.Cmd3) { TimeOut = this.TimeOut, SndData = GetNewSendData(), RcvData = GetNewRcvData(), Name = this._Name };
                }
            }
        }
    }
}
