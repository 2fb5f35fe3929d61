/*
 * Talks to a controller through a worker thread, started by the constructor, that handles one
 * queued command at a time. Callers add cCommand objects through Send or SendNow. The loop takes
 * the first one, sends its frame, decodes the receive buffer until a reply arrives or the wait
 * runs out, and finishes the command as Ok, ErrorParse, ErrorNAK or ErrorTimeOut. The transport is
 * created by Connect from Static.mainConfig.Connection.ConnectionType; until then the loop does
 * nothing. While a firmware flash is active it takes over the loop, and queuing is refused. Every
 * event is posted to the SynchronizationContext captured when the object was constructed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using norriNia.Comm;
using norriNia.Command;
using norriNia.Data;

namespace norriNia
{
    /// <summary>
    /// Biblioteka komunikacyjna do sterownika
    /// </summary>
    public class dalleMex: IDisposable
    {
        /// <summary>
        /// Minimalna wersja firmwaru sterownika
        /// </summary>
        public static Version MinDeviceVersion = new Version("0.2.9.9");

        /// <summary>
        /// One delegate shape for every event here, so that PostCallback&lt;A&gt; can post any of
        /// them.
        /// </summary>
        public delegate void GenericEventHandler<A>(object sender, A args);

        #region ---------EVENT ARGS---------
        /// <summary>
        /// Argumenty zdarzenia rozsyłania informacji tekstowej
        /// </summary>
        public class LogEventArgs : EventArgs
        {
            public eLogType LogType;
            /// <summary>
            /// Stamped when _LogAdd creates the args on the worker thread, not when the posted
            /// handler runs.
            /// </summary>
            public DateTime datetime = DateTime.Now;
            public string LogText = "";
        }

        /// <summary>
        /// Argumenty zdarzenia powiadomienia zakończenia żądania
        /// </summary>
        public class CommandCompletedEventArgs : EventArgs
        {
            public cCommand Command;
        }

        public class ErrorMainArgs : EventArgs
        {
            public Exception ex;
        }
        #endregion

        #region ---------FIELDS---------
        /// <summary>
        /// Read by the worker loop on each pass and cleared by Dispose from another thread, hence
        /// volatile.
        /// </summary>
        private volatile bool thWork = true;
        /// <summary>
        /// Null until the first Connect. Each Connect replaces it with a new instance of the
        /// configured type.
        /// </summary>
        private dalleMexCommInterface CommInterface = null;
        private Thread thMain;
        /// <summary>
        /// Backing field for _Connect. It becomes true only after a valid reply (Ok or NAK), not
        /// merely when the transport opens.
        /// </summary>
        private bool __Connect = false;
        /// <summary>
        /// True while the loop may send the next command, false while it is waiting for a reply.
        /// The loop is therefore either in send mode or in receive mode.
        /// </summary>
        private volatile bool AllowSend = true;
        /// <summary>
        /// The moment the current frame was sent. Receive timeouts are measured from it.
        /// </summary>
        private DateTime dtTimeOut = DateTime.MinValue;
        private Version _DeviceVersion = null;
        private DateTime dtTime = DateTime.Now;
        /// <summary>
        /// The single command in flight. It is removed from the queue when taken, so the queue
        /// never contains it.
        /// </summary>
        private cCommand _CurrentCmd = null;
        /// <summary>
        /// Non-null from Flash until the flash ends. While it is set, sending stops and Send and
        /// SendNow ignore new commands.
        /// </summary>
        private cFlash _Flash = null;
        /// <summary>
        /// Count of consecutive timeouts for the current command. Each one adds 500 ms to the next
        /// wait, and the third ends the command.
        /// </summary>
        private int _TimeOutC = 1;
        private cCommandList _CommandList = new cCommandList();
        /// <summary>
        /// Flash ticks start only 200 ms after Flash is called.
        /// </summary>
        private DateTime dtFlashWait = DateTime.MinValue;

        /// <summary>
        /// Set when the decoder reports a wrong user name or password, and cleared at the start of
        /// every later receive pass.
        /// </summary>
        private bool WrongHTTPUserPassword = false;

        /// <summary>
        /// Context of the constructing thread. Handlers run there instead of on the worker thread.
        /// </summary>
        private System.Threading.SynchronizationContext syncContext = null;

        /// <summary>
        /// Time of the last connect attempt or lost link. Auto-reconnect waits 5 s after it.
        /// </summary>
        private DateTime _ReconnectDelay = DateTime.Now;
        #endregion

        #region ---------CONSTRUCTOR---------
        public dalleMex()
        {
            // Connect reads the connection type and settings from Static.mainConfig, so it has to
            // exist before the worker thread starts.
            if (Static.mainConfig == null) throw new Exception("Static.mainConfig musi być zainicjowany !");
            // Captured before the thread starts, because SynchronizationContext.Current is per
            // thread and the worker thread has none of its own.
            syncContext = System.Threading.SynchronizationContext.Current;
            thMain = new Thread(new ThreadStart(MainThread));
            thMain.Start();
        }
        #endregion
         
        #region ---------PROPERTYS---------
        /// <summary>
        /// Raises events only on a change of state. Going up posts Connected; going down clears the
        /// device version, restarts the reconnect delay, fails the in-flight command as a timeout
        /// and posts Disconnected. Assigning the same value again does nothing beyond the store.
        /// </summary>
        private bool _Connect
        {
            get
            {
                return __Connect;
            }
            set
            {
                if (value && !__Connect)
                {
                    PostCallback<EventArgs>(Connected, EventArgs.Empty);
                    _LogAdd(eLogType.Info, "Nawiązano połaczenie ze sterownikiem.");
                }
                if (!value && __Connect)
                {
                    _DeviceVersion = null;
                    _ReconnectDelay = DateTime.Now;
                    // Fails the in-flight command before Disconnected is posted, so its
                    // CommandCompleted is queued ahead of the Disconnected event.
                    EndCurrentCmd();
                    PostCallback<EventArgs>(Disconnected, EventArgs.Empty);
                    _LogAdd(eLogType.Info, "Utracono połączenie ze sterownikiem.");
                }
                __Connect = value;
            }
        }

        /// <summary>
        /// Lista żądań (przeznaczona tylko do odczytu)
        /// </summary>
        public cCommandList CommandList
        {
            get
            {
                return this._CommandList;
            }
        }

        /// <summary>
        /// Taken from the current transport, so a new Connect brings a new set of counters.
        /// </summary>
        public cStatistics Statistics
        {
            get
            {
                return CommInterface.Statistics;
            }
        }

        /// <summary>
        /// Wersja firmwaru sterownika
        /// </summary>
        public Version DeviceVersion
        {
            get
            {
                return this._DeviceVersion;
            }
        }

        /// <summary>
        /// Zwraca true jeśli interfejs może wprowadzić go tryb aktualizacji
        /// </summary>
        public bool FlashPosible
        {
            get
            {
                return this.CommInterface.IsFlashing;
            }
        }
        #endregion

        #region ---------FUNCTIONS---------
        #region -- Aktualizacja Firmware --

        /// <summary>
        /// Clears the queue, wraps the current transport in a cFlash and posts EnterFlashMode. The
        /// worker loop then drives the flash through Tick. Without a transport only an error is
        /// logged.
        /// </summary>
        public void Flash(cFlash.cFlashFile FF)
        {
            if (CommInterface != null)
            {
                // The timeout counter is set to 1, so after the flash a first receive wait already
                // includes the 500 ms step.
                _TimeOutC = 1;
                _CommandList.Clear();
                _Flash = new cFlash(this.CommInterface, FF);
                _Flash.ChangeState += new cFlash.ChangeStateDelegate(_Flash_ChangeState);
                dtFlashWait = DateTime.Now.AddMilliseconds(200);
                PostCallback<EventArgs>(EnterFlashMode, EventArgs.Empty);
                return;

            }
            _LogAdd(eLogType.Error, "Brak interfejsu komunikacyjnego !");
        }

        /// <summary>
        /// Asks the running flash to stop. The loop detaches it once its state becomes Ready or
        /// ErrorBreak.
        /// </summary>
        public void FlashExit()
        {
            if (_Flash != null)
                _Flash.Break();
        }

        /// <summary>
        /// Re-posts every flash state change so that FlashEvent handlers run on the captured
        /// context.
        /// </summary>
        void _Flash_ChangeState(object sender, cFlash.ChangeStateEventArgs args)
        {
            PostCallback<cFlash.ChangeStateEventArgs>(FlashEvent, args);
        }
        #endregion

        /// <summary>
        /// Each pass tries an auto-reconnect, then, while connected, does one of flash tick, send
        /// or receive check, then updates statistics once a second. It sleeps 1 ms between passes.
        /// An exception in a pass is posted as ErrorMainEvent, and the loop carries on.
        /// </summary>
        private void MainThread()
        {
            while (thWork)
            {
                #region ---TRY CATCH---
                norriNia.Comm.cFrame RcvFrame;
                norriNia.Comm.cFrame.eFrameCheckStatus FrameStatus;
                try
                {
                    #region ---AUTO RECONNECT---
                    // Retries only when a transport exists but has dropped and 5 s have passed
                    // since _ReconnectDelay. Connect resets that time, so a lost link at t=0 is
                    // retried at about t=5 s, and a failing one every 5 s after that. Connect
                    // builds a fresh transport from the current configuration.
                    if (CommInterface != null && !CommInterface.IsConnected && _ReconnectDelay.AddSeconds(5) < DateTime.Now)
                    {
                        _ReconnectDelay = DateTime.Now;
                        _LogAdd(eLogType.Warring, "Reconnect (5 sec)");
                        Disconnect();
                        Thread.Sleep(100);
                        Connect();
                    }
                    #endregion

                    if (CommInterface != null && CommInterface.IsConnected)
                    {
                        #region ---FLASHING---
                        // Flashing pre-empts the send and receive branches, so no command is sent
                        // or received until _Flash is cleared.
                        if (_Flash != null && dtFlashWait < DateTime.Now)
                        {
                            _Flash.Tick();
                            if (_Flash.State == cFlash.eState.Ready || _Flash.State == cFlash.eState.ErrorBreak)
                            {
                                // Detaches the handler before dropping the flash object. Marking
                                // the link lost means the next valid reply raises Connected again.
                                _Flash.ChangeState -= new cFlash.ChangeStateDelegate(_Flash_ChangeState);
                                _Flash = null;
                                _Connect = false;

                                PostCallback<EventArgs>(ExitFlashMode, EventArgs.Empty);
                            }
                        }
                        #endregion
                        #region ---SEND---
                        else if (AllowSend)
                        {
                            // Takes a new command only when none is in flight, which keeps exactly
                            // one request outstanding.
                            if (_CurrentCmd == null && _CommandList.Count > 0)
                            {
                                _CurrentCmd = _CommandList.GetFirstAndRemove();
                            }

                            if (_CurrentCmd != null)
                            {
                                try
                                {
                                    // Clears the receive buffer first, so bytes left from an
                                    // earlier exchange cannot be decoded as the reply to this
                                    // frame.
                                    CommInterface.BufforClear();
                                    // Tells the transport how many commands are still queued
                                    // behind this one.
                                    CommInterface.SetNumberOfWaitingFrames = _CommandList.Count;
                                    CommInterface.Send(_CurrentCmd.BuildSendFrame().BuildSendData());
                                    _LogAdd(eLogType.DataSend, "CmdCount: " + _CommandList.Count.ToString());
                                    _LogAdd(eLogType.DataSend, "SND: " + BitConverter.ToString(_CurrentCmd.BuildSendFrame().BuildSendData()));
                                    // Switches the loop to receive mode and starts the timeout
                                    // clock from this moment.
                                    AllowSend = false;
                                    dtTimeOut = DateTime.Now;
                                }
                                catch (Exception ex)
                                {
                                    // A failed send leaves AllowSend true and _CurrentCmd set, so
                                    // the same command is sent again on the next pass.
                                    _LogAdd(eLogType.Error, "Błąd podczas wysyłania: " + ex.ToString());
                                }
                            }
                        }
                        #endregion
                        #region ---RCV---
                        else
                        {
                            // Decodes the whole receive buffer on every pass. A partial or empty
                            // buffer falls through to the timeout branch until the reply is
                            // complete.
                            FrameStatus = norriNia.Comm.cFrame.DecodeData(CommInterface.GetRxBuffor(), out RcvFrame);
                            WrongHTTPUserPassword = false;
                            switch (FrameStatus)
                            {
                                // Disconnect fails the in-flight command as a timeout and closes
                                // the transport. ConnectionStatus reports ErrorLoginPassword while
                                // the flag is set.
                                case norriNia.Comm.cFrame.eFrameCheckStatus.Error_WrongUserPassword:
                                    WrongHTTPUserPassword = true;
                                    this.Disconnect();
                                    break;

                                #region ---Ok---
                                // A valid reply proves the link is up and resets the timeout
                                // counter. If ParseRxFrame throws, the command finishes as
                                // ErrorParse instead of Ok. Either way it is reported and sending
                                // resumes.
                                case norriNia.Comm.cFrame.eFrameCheckStatus.Ok:
                                    _Connect = true;
                                    _TimeOutC = 0;
                                    _LogAdd(eLogType.DataRcv, "RCV: " + BitConverter.ToString(CommInterface.GetRxBuffor()));
                                    try
                                    {
                                        _CurrentCmd.ParseRxFrame(RcvFrame);
                                        _CurrentCmd.Status = eCommandStatus.Ok; //parse OK
                                    }
                                    catch
                                    {
                                        _CurrentCmd.Status = eCommandStatus.ErrorParse;
                                    }
                                    _CommandCompleted(_CurrentCmd);
                                    _CurrentCmd = null;
                                    AllowSend = true;
                                    break;
                                #endregion
                                #region ---NAK ERROR---
                                // A NAK is still a valid reply, so the link counts as up. The
                                // device's error list is attached to the command, and the command
                                // ends without data.
                                case norriNia.Comm.cFrame.eFrameCheckStatus.Error_NAK:
                                    _Connect = true;
                                    _TimeOutC = 0;
                                    _LogAdd(eLogType.DataRcv, "RCV: " + BitConverter.ToString(CommInterface.GetRxBuffor()));
                                    _LogAdd(eLogType.Error, "NAK");
                                    for (int i = 0; i < RcvFrame.NAK_Errors.Count; i++)
                                    {
                                        _LogAdd(eLogType.Error, "NAK " + i.ToString() + ". " + RcvFrame.NAK_Errors[i].ToString());
                                    }

                                    _CurrentCmd.NAKError = RcvFrame.NAK_Errors;
                                    _CurrentCmd.RcvData = null;
                                    _CurrentCmd.Status = eCommandStatus.ErrorNAK;
                                    _CommandCompleted(_CurrentCmd);
                                    _CurrentCmd = null;
                                    AllowSend = true;
                                    break;
                                #endregion
                                #region ---DEFAULT - CHECK TIMEOUT---
                                default:
                                    // Wait limit = transport default + 500 ms per earlier timeout
                                    // + the command's own timeout. For example, a default of 1000,
                                    // a command timeout of 2000 and a counter of 1 give 3500 ms.
                                    int MaxTimeOut = CommInterface.DefaultTimeOut + 500 * _TimeOutC;
                                    if (_CurrentCmd != null)
                                        MaxTimeOut += _CurrentCmd.TimeOut;
                                    if ((DateTime.Now - dtTimeOut).TotalMilliseconds > MaxTimeOut)
                                    {
                                        _TimeOutC++;
                                        // Starting from 0 after Connect or a reply, the third
                                        // expired wait ends the command as ErrorTimeOut and marks
                                        // the link lost. On the first two, AllowSend goes back to
                                        // true while _CurrentCmd stays set, so the same command is
                                        // resent with a longer wait.
                                        if (_TimeOutC >= 3)
                                        {
                                            EndCurrentCmd();
                                            _Connect = false;
                                            _TimeOutC = 0;
                                        }
                                        else
                                        {
                                            _LogAdd(eLogType.Warring, "TimeOut [" + _TimeOutC + "]!, FrameStatus: " + FrameStatus.ToString() + ", Frame: " + BitConverter.ToString(CommInterface.GetRxBuffor()));
                                        }
                                        AllowSend = true;
                                    }
                                    break;
                                #endregion
                            }
                        }
                        #endregion

                        #region ---STATISTIC---
                        // Recomputes the speed figures about once a second, and only while the
                        // transport is connected.
                        if (dtTime.AddSeconds(1) < DateTime.Now)
                        {
                            dtTime = DateTime.Now;
                            this.Statistics.Calc();
                        }
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    ErrorMainArgs er = new ErrorMainArgs();
                    er.ex = ex;
                    PostCallback<ErrorMainArgs>(ErrorMainEvent, er);
                }
                #endregion

                // Yields the CPU between passes so the loop does not spin at full speed.
                Thread.Sleep(1);
            } //while
        }

        /// <summary>
        /// Kończy bieżąca operację jako TimeOut 
        /// </summary>
        private void EndCurrentCmd()
        {
            // Used on timeout, on a lost link and by Disconnect. A command in flight is reported
            // as ErrorTimeOut with no data, and the slot is always emptied.
            if (_CurrentCmd != null)
            {
                _LogAdd(eLogType.Warring, "TimeOut !, Frame: " + BitConverter.ToString(CommInterface.GetRxBuffor()));
                _CurrentCmd.RcvData = null;
                _CurrentCmd.Status = eCommandStatus.ErrorTimeOut;
                _CommandCompleted(_CurrentCmd);
            }
            _CurrentCmd = null;
        }

        /// <summary>
        /// Nawiązuje połączenie z modułem (w razie błędu zwraca false)
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            // Set first, so that auto-reconnect waits 5 s from this attempt even if it fails.
            _ReconnectDelay = DateTime.Now;
            try
            {

                // The type is read at call time, so a change in the configuration takes effect at
                // the next Connect.
                if (Static.mainConfig.Connection.ConnectionType == CFG.mainConfig.sConnection.eConnectionType.HTTP)
                {
                    CommInterface = new dalleMexCommHTTP();
                }
                else if (Static.mainConfig.Connection.ConnectionType == CFG.mainConfig.sConnection.eConnectionType.RS232)
                {
                    CommInterface = new dalleMexCommRS232();
                }
                else if (Static.mainConfig.Connection.ConnectionType == CFG.mainConfig.sConnection.eConnectionType.Socket)
                {
                    CommInterface = new dalleMexCommSocket();
                }
                else
                {
                    throw new Exception("Brak interfejsu: " + Static.mainConfig.Connection.ConnectionType.ToString());
                }

                CommInterface.LoadCFG(Static.mainConfig);
                CommInterface.Connect();

                _LogAdd(eLogType.Info, "Połączenie zostało otwarte.");
                // Commands queued before this call are dropped, and the send state is reset. The
                // link only counts as up, and Connected is only posted, after the first valid
                // reply.
                _CommandList.Clear();
                AllowSend = true;
                _CurrentCmd = null;
                _TimeOutC = 0;

                // True means only that the transport opened. It says nothing about whether the
                // device has answered.
                return true;
            }
            catch (Exception ex)
            {
                _LogAdd(eLogType.Error, "Nie udało się nawiązać połączenia ze sterownikiem. Błąd: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The in-flight command is failed first, then the transport is closed and the link marked
        /// lost, which posts Disconnected if it was up. Any exception, including one from a missing
        /// transport, is only logged.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                this.EndCurrentCmd();
                CommInterface.Disconnect();
                _Connect = false;
                _LogAdd(eLogType.Info, "Połączenie zostało zamknięte.");
            }
            catch (Exception ex)
            {
                _LogAdd(eLogType.Error, "Wystąpił błąd podczas zamykania połączenia. " + ex.ToString());
            }
        }

        /// <summary>
        /// Checked in order: login failure, then flash mode, then Ok only when the transport is
        /// open and a valid reply has been seen. Anything else is NotConnect.
        /// </summary>
        public eConnectionStatus ConnectionStatus
        {
            get
            {
                if (WrongHTTPUserPassword) return eConnectionStatus.ErrorLoginPassword;
                if (_Flash != null) return eConnectionStatus.FlashMode;
                if (CommInterface != null && CommInterface.IsConnected && _Connect)
                    return eConnectionStatus.Ok;
                return eConnectionStatus.NotConnect;
            }
        }

        public string ConnectionInfo
        {
            get
            {
                if (CommInterface != null) return CommInterface.Information;
                return "<Brak interfejsu>";
            }
        }
        #endregion

        #region ---FUNCTIONS - ADD TO COMMANDLIST---
        /// <summary>
        /// Umieszcza żądanie na końcu kolejki
        /// </summary>
        /// <param name="Command">Obiekt żądania</param>
        public void Send(cCommand Command)
        {
            // During a flash the command is dropped without notice; otherwise it goes to the end
            // of the queue.
            if (_Flash == null)
                _CommandList.Add(Command);
        }

        /// <summary>
        /// Umieszcza żądanie na końcu kolejki
        /// </summary>
        /// <param name="Command">Obiekt żądania</param>
        /// <param name="ID">ID komendy</param>
        public void Send(cCommand Command, string ID)
        {
            // A null command is ignored. Otherwise the ID is set and the command is queued without
            // the duplicate check.
            if (Command != null)
            {
                Command.ID = ID;
                Send(Command, false);
            }
        }

        public void Send(cCommand Command, bool IfNotExist)
        {
            if (_Flash == null)
            {
                // With IfNotExist, the command is appended only when IsTxFrame finds no queued
                // command with the same Cmd1, Cmd2 and Cmd3. The in-flight command is no longer in
                // the queue, so a duplicate of it is still appended.
                if (IfNotExist && !_CommandList.IsTxFrame(Command.Cmd1, Command.Cmd2, Command.Cmd3))
                    Send(Command);
                else if (!IfNotExist)
                    Send(Command);
            }
        }

        public void Send(cCommand Command, bool IfNotExist, string ID)
        {
            if (Command != null)
            {
                Command.ID = ID;
                Send(Command, IfNotExist);
            }
        }

        /// <summary>
        /// Umieszcza żądanie na POCZĄTKU kolejki
        /// </summary>
        /// <param name="Command">Obiekt żądania</param>
        public void SendNow(cCommand Command)
        {
            // Puts the command at the head of the queue. It is sent once the current command
            // finishes; the one in flight is not interrupted.
            if (_Flash == null)
                _CommandList.Insert(0, Command);
        }

        /// <summary>
        /// Umieszcza żądanie na POCZĄTKU kolejki
        /// </summary>
        /// <param name="Command">Obiekt żądania</param>
        /// <param name="ID">ID komendy</param>
        public void SendNow(cCommand Command, string ID)
        {
            if (Command != null)
            {
                Command.ID = ID;
                SendNow(Command);
            }
        }
        #endregion

        #region ---FUNCTIONS - INVOKE EVENT IN MAIN THREAD---
        /// <summary>
        /// Posting is asynchronous, so the worker thread never waits for a handler. The delegate
        /// and args are captured at call time, so subscribers added afterwards miss this call, and
        /// with no subscribers nothing is posted.
        /// </summary>
        protected void PostCallback<A>(GenericEventHandler<A> handler, A args)
        {
            if (handler == null)
                return;

            syncContext.Post(state => { handler(this, args); }, null);
        }
        #endregion

        #region ---EVENT - Log Add with type info---
        /// <summary>
        /// Wszystkie logi biblioteki przekazywane są za pomocą tego zdarzenia
        /// </summary>
        public event GenericEventHandler<LogEventArgs> LogAdd;
        /// <summary>
        /// Every log line becomes its own posted LogAdd call on the captured context.
        /// </summary>
        private void _LogAdd(eLogType LogType, string LogText)
        {
            LogEventArgs e = new LogEventArgs();
            e.LogText = LogText;
            e.LogType = LogType;
            PostCallback<LogEventArgs>(LogAdd, e);
        }
        #endregion

        #region ---EVENT - CommandCompleted---
        /// <summary>
        /// Zdarzenie wywoływane po odbiorze odpowiedzi na wysłane żądanie
        /// </summary>
        public event GenericEventHandler<CommandCompletedEventArgs> CommandCompleted;
        /// <summary>
        /// A successful version reply also updates DeviceVersion; a malformed version string
        /// leaves it as it was.
        /// </summary>
        private void _CommandCompleted(cCommand Command)
        {
            Version Wersja;
            // For the version command, RcvData is cast to data_P_string before its text is parsed.
            if (Command.CommandName == eCommandName.CMD_CFG_VERSION && Command.Status == eCommandStatus.Ok && Command.RcvData != null
                && Version.TryParse(((data_P_string)Command.RcvData).Value, out Wersja))
            {
                _DeviceVersion = Wersja;
            }

            // Posted for every finished command, whatever its status.
            CommandCompletedEventArgs e = new CommandCompletedEventArgs();
            e.Command = Command;
            PostCallback<CommandCompletedEventArgs>(CommandCompleted, e);
        }
        #endregion

        #region ---EVENT - FlashEvent---
        public event GenericEventHandler<cFlash.ChangeStateEventArgs> FlashEvent;
        #endregion

        #region ---EVENTs - Error operations in main thread---
        public event GenericEventHandler<ErrorMainArgs> ErrorMainEvent;
        #endregion

        #region ---EVENTs - Connect / Disconnect---
        public event GenericEventHandler<EventArgs> Connected;
        public event GenericEventHandler<EventArgs> Disconnected;
        public event GenericEventHandler<EventArgs> EnterFlashMode;
        public event GenericEventHandler<EventArgs> ExitFlashMode;
        #endregion

        /// <summary>
        /// Byte amounts are recorded through BytesSend and BytesRcv. Calc, which the worker loop
        /// calls about once a second, turns the last second of them into TxSpeed and RxSpeed.
        /// </summary>
        public class cStatistics
        {
            public long FramesSend = 0;
            public long FramesRcv = 0;

            class cSpeedCalc
            {
                private List<cSpeed> _list = new List<cSpeed>();
                private long Sum = 0;
                private double _Speed = 0;

                /// <summary>
                /// Walks backwards so that removals do not shift entries not yet visited. Entries
                /// one second old or more are dropped and the rest are summed; the sum is then
                /// divided by the age of the oldest remaining entry. For example, 300 bytes from
                /// 0.5 s ago and 200 bytes from 0.2 s ago give 500 / 0.5 = 1000 bytes per second.
                /// </summary>
                public void Calc()
                {
                    long s = 0;
                    for (int i = _list.Count - 1; i >= 0; i--)
                    {
                        if (_list[i].Time.AddSeconds(1) <= DateTime.Now)
                        {
                            _list.Remove(_list[i]);
                        }
                        else
                        {
                            s += _list[i].Bytes;
                        }
                    }
                    this.Sum = s;

                    if (_list.Count > 0)
                    {
                        // Sorting by time puts the oldest surviving entry at index 0, and its age
                        // is the length of the window.
                        _list.Sort();
                        TimeSpan ts = DateTime.Now - _list[0].Time;
                        // The guard avoids dividing by zero when the oldest entry was stamped at
                        // the current instant.
                        if (ts.TotalSeconds > 0)
                            _Speed = Sum / ts.TotalSeconds;
                        else
                            _Speed = 0;
                    }
                    else
                    {
                        _Speed = 0;
                    }
                }

                public void AddBytes(long Bytes)
                {
                    _list.Add(new cSpeed(Bytes));
                }

                public double Speed
                {
                    get
                    {
                        return _Speed;
                    }
                }

                /// <summary>
                /// One recorded amount, stamped with the time it was added. CompareTo orders
                /// entries by that time for the sort in Calc.
                /// </summary>
                class cSpeed : IComparable
                {
                    public long Bytes = 0;
                    public DateTime Time = DateTime.Now;

                    public cSpeed(long Bytes)
                    {
                        this.Bytes = Bytes;
                    }

                    #region IComparable Members

                    public int CompareTo(object obj)
                    {
                        return this.Time.CompareTo(((cSpeed)obj).Time);
                    }

                    #endregion
                }
            }

            cSpeedCalc _Send = new cSpeedCalc();
            cSpeedCalc _Rcv = new cSpeedCalc();

            public void BytesSend(long Bytes)
            {
                _Send.AddBytes(Bytes);
            }

            public void BytesRcv(long Bytes)
            {
                _Rcv.AddBytes(Bytes);
            }

            public void Calc()
            {
                _Send.Calc();
                _Rcv.Calc();
            }

            public double TxSpeed
            {
                get
                {
                    return _Send.Speed;
                }
            }

            public double RxSpeed
            {
                get
                {
                    return _Rcv.Speed;
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Signals the loop to stop, waits up to 2 s for the thread to finish, aborting it past
        /// that, and closes the connection.
        /// </summary>
        public void Dispose()
        {
            thWork = false;
            if (thMain != null && thMain.IsAlive)
            { 
                if(!thMain.Join(2000)) thMain.Abort();
            }
            // Disconnect runs only after the loop has stopped, so auto-reconnect cannot reopen the
            // link. It is skipped when no transport was ever created.
            if (CommInterface != null)
                Disconnect();
        }

        #endregion
    }
}
