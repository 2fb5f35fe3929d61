/*
 * Transport contract for the controller link: connect and disconnect, send raw bytes or an array
 * slice, read received bytes singly or as a buffer, load settings, and expose statistics and
 * state.
 */
using System;
using System.Net.Sockets;
using System.IO.Ports;

namespace norriNia.Comm
{
    public interface dalleMexCommInterface
    {
        void Connect();
        void Disconnect();
        void Send(params byte[] Data);
        void Send(byte[] Data, int Index, int Length);
        byte[] GetRxBuffor();
        byte? GetRxByte();

        void BufforClear();

		void Flush();

        bool IsConnected
        {
            get;
        }

        void LoadCFG(norriNia.CFG.mainConfig cfg);

        dalleMex.cStatistics Statistics { get; }

		bool IsFlashing { get; }
		string Information { get; }
		int DefaultTimeOut { get; }
        int SetNumberOfWaitingFrames { set; }
    }
}
