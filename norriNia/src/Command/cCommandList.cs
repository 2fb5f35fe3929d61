using System;
using System.Collections.Generic;

namespace norriNia.Command
{
    /// <summary>
    /// Add silently drops commands once 200 are queued; Insert has no limit. Commands are queued
    /// from the UI thread and taken by dalleMex's worker, so every change locks the list.
    /// </summary>
    public class cCommandList
    {
        List<cCommand> _list = new List<cCommand>();

        public void Add(cCommand Command)
        {
            lock (this) if (_list.Count < 200) _list.Add(Command);
        }
        /// <summary>
        /// The index argument is ignored and the command always goes to the front.
        /// </summary>
        public void Insert(int index, cCommand Command)
        {
            //kolejkuje na początek, pomijam indexowanie. Index określa, które z połączeń obsługuje zapytanie, w GSM nie ma wyboru
            lock (this) _list.Insert(0, Command);
        }
        public void Remove(cCommand Command)
        {
            lock (this) _list.Remove(Command);
        }
        public void Clear()
        {
            lock (this) _list.Clear();
        }
        public int Count { get { return _list.Count; } }

        /// <summary>
        /// Returns null when the queue is empty.
        /// </summary>
        public cCommand GetFirstAndRemove()
        {
            lock (this) if (_list.Count > 0)
            {
                cCommand cmd = _list[0];
                Remove(cmd);
                return cmd;
            }
            return null;              
        }


        public cCommand this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        /// <summary>
        /// znajduje zapytanie oczekujące na odpowiedź na podstawie parametrów ramki wysyłanej
        /// </summary>
        public cCommand this[byte Cmd1, byte Cmd2, byte Cmd3]
        {
            get
            {
                lock (this)
                {
                    try
                    {
                        //od końca, bo bardziej efektywnie, są wysyłane na koniec
                        for (int i = _list.Count - 1; i >= 0; i--)
                        {
                            if (_list[i].Cmd1 == Cmd1 && _list[i].Cmd2 == Cmd2 && _list[i].Cmd3 == Cmd3)
                                return _list[i];
                        }
                    }
                    catch
                    {
                        return null;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Returns the first match by Cid, or null if none matches.
        /// </summary>
        public cCommand this[CId cid]
        {
            get
            {
                lock (this)
                {

                    for (int i = 0; i < _list.Count; i++)
                    {
                        if (_list[i].Cid == cid)
                            return _list[i];
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// True when a queued command has the same three command bytes.
        /// </summary>
        public bool IsTxFrame(byte Cmd1, byte Cmd2, byte Cmd3)
        {
            return (this[Cmd1, Cmd2, Cmd3] != null);
        }

    }
}
