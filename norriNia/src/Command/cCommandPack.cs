/*
 * Sends a group of commands through one dalleMex connection and reports their progress as events.
 * Every command is sent with one pack ID, and only completion replies carrying that ID are
 * counted. Each reply raises CommandPart or CommandError. When the count reaches the number of
 * listed commands, CommandComplete is raised. If that does not happen within 30 seconds of Send,
 * TimeOutError is raised instead. Events run on the synchronization context captured at
 * construction, when there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace norriNia.Command
{
    public class cCommandPack
    {
        /// <summary>
        /// Shared connection. The constructor subscribes to its CommandCompleted event, so this
        /// pack sees every completion reply and has to filter them by IDT.
        /// </summary>
        private dalleMex dallemex;
        private List<cCommand> _list = new List<cCommand>();
        private System.Threading.SynchronizationContext syncContext;
        /// <summary>
        /// Pack ID: a timestamp down to five fraction digits plus a random number below 100000, so
        /// two packs built in the same tick still get different IDs in all but rare cases.
        /// </summary>
        String IDT = "";
        /// <summary>
        /// Replies counted since the last Send, failures included.
        /// </summary>
        private int CompletedCount = 0;
        /// <summary>
        /// Timeout in milliseconds, used as the timer interval.
        /// </summary>
        private Double cTimeOut = 30000;
        private System.Timers.Timer tmTimeOut;
        public cCommandPack(dalleMex dallemex)
        {
            // Captured on the constructing thread. Without a context, for example off a UI thread,
            // it is null and handlers run on the timer or dalleMex thread.
            this.syncContext = System.Threading.SynchronizationContext.Current;
            Random R=new Random();
            IDT = DateTime.Now.ToString("yyyyMMddHHmmssfffff") +R.Next(100000).ToString();
            this.dallemex = dallemex;
            this.dallemex.CommandCompleted += new dalleMex.GenericEventHandler<dalleMex.CommandCompletedEventArgs>(dallemex_CommandCompleted); 

            tmTimeOut = new System.Timers.Timer();
            tmTimeOut.Interval =cTimeOut;
            tmTimeOut.Elapsed+= new System.Timers.ElapsedEventHandler(tmTimeOut_Elapsed);
        }

        /// <summary>
        /// The timer stops itself on its first tick; with its default AutoReset it would otherwise
        /// raise TimeOutError every 30 seconds.
        /// </summary>
        void tmTimeOut_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            tmTimeOut.Stop();
            PostCallback(TimeOutErrorEventHandler, EventArgs.Empty);
        }

        void dallemex_CommandCompleted(object sender, dalleMex.CommandCompletedEventArgs args)
        {
            // All dalleMex replies arrive here, including those of other packs and callers.
            if (args.Command.ID != IDT)
            {
                return;
            }
            if (args.Command.Status == eCommandStatus.Ok)
            {
                PostCallback(CommandPartEventHandler, EventArgs.Empty);
            }
            else
            {
                PostCallback(CommandErrorEventHandler, EventArgs.Empty);
            }
            CompletedCount++;
            // The comparison uses the list's count at the moment of the reply. For example, three
            // commands with two OK replies and one failed reply give CommandPart twice,
            // CommandError once, then CommandComplete.
            if (CompletedCount == _list.Count)
            {
                // Stopping the timer here keeps TimeOutError from following a finished pack.
                tmTimeOut.Stop();          
                PostCallback(CommandCompleteEventHandler, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Empties the list only; CompletedCount and the timer are left as they are.
        /// </summary>
        public void Clear()
        {
            _list.Clear();
        }

        public Int32 Count
        {
            get
            {
                return _list.Count;
            }
        }
        public void AddCommand(cCommand cmd)
        {
            _list.Add(cmd);
        }
        public void AddCommand(cCommand[] cmd)
        {
            for (int i = 0; i < cmd.Length; i++)
            {
                AddCommand(cmd[i]);
            }
        }

        /// <summary>
        /// Linear search that returns the first command whose Cid equals the key, or null when none
        /// does.
        /// </summary>
        public cCommand this[CId cid]
        {
            get
            {            
                for (int i = 0; i < _list.Count; i++)
                {
                    if (_list[i].Cid == cid)
                    {
                        return _list[i];
                    }
                }                
                return null;
            }
        }

        /// <summary>
        /// The timer starts before the first command goes out, so the 30 seconds cover the whole
        /// pack. An empty list sends nothing and gets no replies, so only TimeOutError follows.
        /// </summary>
        public void Send()
        {
            tmTimeOut.Start();
            CompletedCount = 0;
            for (int i = 0; i < _list.Count; i++)
            {
                dallemex.SendNow(_list[i],IDT);
            }
        }

        #region GenericEvents
        public delegate void GenericEventHandler<A>(Object sender, A args);

        /// <summary>
        /// Does nothing when nobody is subscribed. With a context, Post queues the call, so the
        /// handler runs after the reply handler has returned and may see later state.
        /// </summary>
        protected void PostCallback<A>(GenericEventHandler<A> handler, A args)
        {
            if (handler != null)
            {
                if (syncContext != null)
                {
                    syncContext.Post(delegate { handler(this, args); }, null);
                }
                else
                {
                    handler(this, args);
                }
            }
        }

        #region Events

        private GenericEventHandler<EventArgs> CommandPartEventHandler; // EventHandlers
        /// <summary>
        /// Komenda wykonała się lub nie.
        /// </summary>
        public event GenericEventHandler<EventArgs> CommandPart // EventHandler
        {
            // The Synchronized option locks the instance during add and remove, so concurrent
            // subscribers do not overwrite each other's delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.CommandPartEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.CommandPartEventHandler -= value;
            }
        }
        private GenericEventHandler<EventArgs> CommandCompleteEventHandler; // EventHandlers
        /// <summary>
        /// Wszystkie komendy zakończone.
        /// </summary>
        public event GenericEventHandler<EventArgs> CommandComplete // EventHandler
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.CommandCompleteEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.CommandCompleteEventHandler -= value;
            }
        }
        private GenericEventHandler<EventArgs> CommandErrorEventHandler; // EventHandlers
        /// <summary>
        /// Komenda zakończona błędem.
        /// </summary>
        public event GenericEventHandler<EventArgs> CommandError // EventHandler
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.CommandErrorEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.CommandErrorEventHandler -= value;
            }
        }

        private GenericEventHandler<EventArgs> TimeOutErrorEventHandler; // EventHandlers
        /// <summary>
        /// Przekroczono czas oczekiwania.
        /// </summary>
        public event GenericEventHandler<EventArgs> TimeOutError // EventHandler
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.TimeOutErrorEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.TimeOutErrorEventHandler -= value;
            }
        }

        #endregion
        #endregion
    }
}
