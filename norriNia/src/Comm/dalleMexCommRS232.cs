/*
 * Serial link to the controller: Connect builds and opens a new SerialPort at 8 data bits, no
 * parity and one stop bit, using CFG_CommPort and CFG_CommSpeed, which LoadCFG can replace
 * beforehand. Send writes only while the port is open and counts frames and bytes in the shared
 * statistics object. GetRxBuffor drains pending bytes into the Data list, which keeps growing
 * across calls until BufforClear empties it and counts one received frame, so a caller reads,
 * parses, then clears. GetRxByte instead takes a single byte straight from the port and leaves
 * that list alone.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;
using norriNia.CFG;

namespace norriNia.Comm
{
    public class dalleMexCommRS232 : dalleMexCommInterface
    {
        /// <summary>
        /// Holds every byte read by GetRxBuffor since the last BufforClear; nothing else empties
        /// it.
        /// </summary>
        private List<byte> Data = new List<byte>();
        private SerialPort port; 
        
        public void Connect()
        {
            // A fresh port is built on each Connect, so values set by LoadCFG take effect only at
            // the next Connect.
            port = new SerialPort();
            port.StopBits = StopBits.One;
            port.Parity = Parity.None;
            port.DataBits = 8;
            port.PortName = CFG_CommPort;
            port.BaudRate = CFG_CommSpeed;           
            port.Open();
        }

        public void Disconnect()
        {
            port.Close();
            port.Dispose();  
        }

        public void Send(byte[] Data)
        {
            // Sends the whole array, so Data must not be null because its Length is read here.
            Send(Data,0,Data.Length);
        }

        public void Send(byte[] Data,int Index,int Length)
        {
            // Writing while the port is closed or not yet created is skipped without error, and
            // nothing is counted.
            if ((port != null) && (port.IsOpen))
            {
                port.Write(Data, Index, Length);
                _Statistics.FramesSend++;
                _Statistics.BytesSend(Length);
            }            
        }

        #region Odbiór Danych
        public byte[] GetRxBuffor()
        {
            lock (this)
            {
                if (port.IsOpen)
                {
                    int count = 0;
                    // Reads one byte at a time until the driver reports none pending. The returned
                    // array holds all bytes kept since the last BufforClear, not only new ones:
                    // e.g. 3 kept plus 2 arriving returns 5 bytes, while the statistics add only
                    // 2.
                    while (port.IsOpen && port.BytesToRead > 0)
                    {
                        try
                        {
                            Data.Add((byte)port.ReadByte());
                        }
                        catch
                        {
                        }
                        count++;
                    }
                    #region Statystyki
                    _Statistics.BytesRcv(count);
                    #endregion
                    return Data.ToArray();
                }
                else
                {
                    return new byte[]{ };
                }
            }
        }

        public byte? GetRxByte()
        {
            lock (this)
            {
                if (port.IsOpen && port.BytesToRead > 0)
                {
                    // A byte taken here never enters the Data list, so a later GetRxBuffor result
                    // will not contain it.
                    return (byte)port.ReadByte();
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion

        public void BufforClear()
        {
            _Statistics.FramesRcv++;
            Data.Clear();
        }

        public bool IsConnected
        {
            get
            {
                if ((port != null) && (port.IsOpen))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsFlashing
        {
            get
            {
                return true;
            }
        }

        #region Statystyki
        private dalleMex.cStatistics _Statistics = new dalleMex.cStatistics();
        /// <summary>
        /// Statystyki
        /// </summary>
        public dalleMex.cStatistics Statistics
        {
            get { return _Statistics; }
        }
        #endregion

        public void Flush()
        {
            // Drops whatever is pending in both driver buffers; Connect must have created the port
            // first.
            port.DiscardInBuffer();
            port.DiscardOutBuffer();                       
        }

        


        public string CFG_CommPort = "COM6";
        public int CFG_CommSpeed = 115200;

        /// <summary>
        /// Only updates the fields; call it before Connect for the values to be used.
        /// </summary>
        public void LoadCFG(mainConfig cfg)
        {
            CFG_CommPort = cfg.Connection.RS232_PortName;            
            CFG_CommSpeed = cfg.Connection.RS232_PortSpeed;
        }

        public string Information
        {
            get { return "RS232 " + CFG_CommPort; }
        }


        public int DefaultTimeOut
        {
            get
            {
                return 500;
            }
        }

        public int SetNumberOfWaitingFrames
        {
            set
            {                
            }
        }

    }
}
