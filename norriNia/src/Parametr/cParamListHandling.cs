/*
 * Reads or writes a device's whole parameter set through dalleMex, and saves or loads it as a
 * password-protected zip of binary-serialized entries. ReadAll and WriteAll both start by sending
 * a CMD_CFG_VERSION request tagged with this object's IDT. The reply's version picks the set of
 * parameter codes, and then one command per parameter goes out under the same tag. Each tagged
 * reply updates the matching parameter's Status, after which ParamChanged is raised and, once
 * every parameter is finished or failed, OperationCompleted. WriteAll expects ParamList to be
 * filled already, by a read or by loading a file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using norriNia.Command;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace norriNia.Parametr
{
    public class cParamListHandling: IDisposable
    {
        private dalleMex dallemex;
        /// <summary>
        /// Tag taken from the creation time; replies carrying any other ID are ignored by the
        /// completion handler.
        /// </summary>
        private string IDT = "PLH_" + DateTime.Now.ToString("yyyyMMddHHmmssfffff");
        public cParamList ParamList;

        /// <summary>
        /// Selects the branch taken for each reply, the lookup key for parameters and the statuses
        /// counted for progress.
        /// </summary>
        public eMode Mode;
        private bool _WithCalib;

        public cParamListHandling(dalleMex dallemex)
        {
            // Captured here so the events are posted to the context of the creating thread rather
            // than raised inside dalleMex's callback.
            this.syncContext = SynchronizationContext.Current;

            this.dallemex = dallemex;
            // Dispose removes this subscription again.
            this.dallemex.CommandCompleted += new dalleMex.GenericEventHandler<dalleMex.CommandCompletedEventArgs>(dallemex_CommandCompleted);
        }

        private void dallemex_CommandCompleted(object sender, dalleMex.CommandCompletedEventArgs args)
        {
            //to nasza paczka
            if (args.Command.ID == IDT)
            {
                //odczytujemy wersje

                if (args.Command.CommandName == eCommandName.CMD_CFG_VERSION)
                {
                    Version Wersja = null;
                    byte[] zestaw = new byte[0];
                    try
                    {
                        // The version is parsed from the reply text; if that parse or
                        // GetParamZestaw throws, Error is posted and the reply is not processed
                        // further.
                        Wersja = new Version(args.Command.RcvData.ToString());
                        zestaw = cParamList.GetParamZestaw(Wersja, _WithCalib);
                    }
                    catch
                    {
                        PostCallback<EventArgs>(Error, EventArgs.Empty);
                        return;
                    }
                    if (Mode == eMode.Read)
                    {
                        // A read always builds a fresh list from the version's code set, then
                        // marks each parameter ToLoad, clears its data and sends its read command.
                        ParamList = new cParamList(zestaw);
                        ParamList.Info.Wersja = Wersja;
                        for (int Index = 0; Index < ParamList.Count; Index++)
                        {
                            ParamList[Index].Status = eParamStatus.ToLoad;
                            ParamList[Index].Data = null;
                            cCommand cmd = ParamList[Index].ReadCMD();
                            cmd.ID = IDT;
                            dallemex.Send(cmd);
                        }
                        PostCallback<EventArgs>(ParamChanged, EventArgs.Empty);
                    }
                    if (Mode == eMode.Write)
                    {
                        for (int Index = 0; Index < ParamList.Count; Index++)
                        {
                            // A parameter with no Data is marked Error and nothing is sent for it.
                            if (ParamList[Index].Data != null)
                            {
                                // Only codes the device's version knows are written. Example: with
                                // zestaw {1, 2, 5} and a Cmd3 of 3, no command is sent and the
                                // parameter is marked Saved.
                                if (Check(zestaw, ParamList[Index].WriteCid.Cmd3))
                                {
                                    ParamList[Index].Status = eParamStatus.ToSave;
                                    cCommand cmd = ParamList[Index].WriteCMD();
                                    cmd.ID = IDT;
                                    dallemex.Send(cmd, IDT);

                                }
                                else
                                    ParamList[Index].Status = eParamStatus.Saved;
                            }
                            else
                                ParamList[Index].Status = eParamStatus.Error;
                        }
                        PostCallback<EventArgs>(ParamChanged, EventArgs.Empty);
                        // Nothing to send: no reply will finish the write, so it ends here.
                        if (ParamList.Count == ParamList.CountByStatus(eParamStatus.Saved) + ParamList.CountByStatus(eParamStatus.Error))
                            PostCallback<EventArgs>(OperationCompleted, EventArgs.Empty);
                    }

                }



                // Every tagged reply, the version reply included, is also looked up by its Cid in
                // the list; before the first version reply of a read the list is null and this
                // step is skipped.
                if (ParamList != null)
                {


                    // A reply matching no parameter for the current Mode gives null and changes
                    // nothing.
                    cParametr Param = ParamList[args.Command.Cid, Mode];
                    if (Param != null)
                    {
                        if (args.Command.Status == eCommandStatus.Ok)
                        {
                            if (Mode == eMode.Read)
                            {
                                Param.Data = args.Command.RcvData;
                                Param.Status = eParamStatus.Loaded;
                            }
                            if (Mode == eMode.Write)
                                Param.Status = eParamStatus.Saved;

                        }
                        else
                        {
                            // Any status other than Ok drops the data and counts the parameter as
                            // failed, so the operation can still complete.
                            Param.Data = null;
                            Param.Status = eParamStatus.Error;
                        }
                        PostCallback<EventArgs>(ParamChanged, EventArgs.Empty);

                        // Completion needs every parameter finished or failed. Example: 10
                        // parameters with 8 Loaded and 2 Error post OperationCompleted.
                        if (Mode == eMode.Read)
                            if (ParamList.Count == ParamList.CountByStatus(eParamStatus.Loaded) + ParamList.CountByStatus(eParamStatus.Error))
                                PostCallback<EventArgs>(OperationCompleted, EventArgs.Empty);
                        if (Mode == eMode.Write)
                            if (ParamList.Count == ParamList.CountByStatus(eParamStatus.Saved) + ParamList.CountByStatus(eParamStatus.Error))
                                PostCallback<EventArgs>(OperationCompleted, EventArgs.Empty);

                    }

                }
            }

        }

        public void ReadAll(bool WithCalib)
        {
            // Cleared so that replies arriving before the new version reply are not matched
            // against the old list.
            this.ParamList = null;
            Mode = eMode.Read;
            _WithCalib = WithCalib;
            dallemex.Send(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION), IDT);
        }

        public void WriteAll(bool WithCalib)
        {
            // Unlike ReadAll, the current ParamList is kept, because its Data is what gets
            // written.
            Mode = eMode.Write;
            _WithCalib = WithCalib;
            dallemex.Send(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION), IDT);
        }

        /// <summary>
        /// Linear search for the byte d in data.
        /// </summary>
        private bool Check(byte[] data, byte d)
        {
            for (int i = 0; i < data.Length; i++)
                if (data[i] == d) return true;
            return false;
        }

        /// <summary>
        /// Example: 10 parameters with 3 Error and 4 Loaded give 70. With zero parameters the
        /// double division gives NaN.
        /// </summary>
        public double PercentageOfCompletion
        {
            get
            {
                switch (Mode)
                {
                    case eMode.Read:
                        return (double)(ParamList.CountByStatus(eParamStatus.Error) + ParamList.CountByStatus(eParamStatus.Loaded)) / (double)ParamList.Count * 100;
                    case eMode.Write:
                        return (double)(ParamList.CountByStatus(eParamStatus.Error) + ParamList.CountByStatus(eParamStatus.Saved)) / (double)ParamList.Count * 100;
                }
                // Any other Mode reports 0.
                return 0;
            }
        }

        /// <summary>
        /// Returns the info entry of a parameter file without loading the parameters, or null if
        /// there is none or if opening, reading or deserializing throws.
        /// </summary>
        public cParamList.sInfo? GetInfoFromFile(String file)
        {
            cParamList.sInfo? info = null;
            // The binder limits which types the file can make the formatter create.
            BinaryFormatter bf = new BinaryFormatter { Binder = new ParamFileBinder() };
            ZipInputStream s = null;
            try
            {
                s = new ZipInputStream(File.OpenRead(file));
                s.Password = zipPassword;
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    // Each entry is copied in full into memory in 2048-byte blocks before it is
                    // deserialized.
                    MemoryStream ms = new MemoryStream();
                    byte[] data = new byte[2048];
                    // Read in each block from the ZipInputStream passing it to the MemoryStream.
                    int size = s.Read(data, 0, data.Length);
                    while (size > 0)
                    {
                        ms.Write(data, 0, size);
                        size = s.Read(data, 0, data.Length);
                    }
                    ms.Position = 0;
                    // The comparison uses only the entry's file name, so an info entry inside a
                    // folder also matches.
                    if (Path.GetFileName(theEntry.Name) == "info")
                    {
                        info = (cParamList.sInfo?)bf.Deserialize(ms);
                        break;
                    }
                }
                s.Close();
                s.Dispose();
            }
            catch
            {
                if (s != null)
                    s.Close();
            }
            return info;

        }

        /// <summary>
        /// Replaces ParamList with the file's contents. The info entry sets Info, and every other
        /// entry is read as one cParametr in the order the zip stores them. A parameter entry that
        /// fails to deserialize is skipped alone, while any other failure leaves ParamList null.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
           
            ParamList = new cParamList(new byte[0]);
            // Empties the list, whatever the constructor put into it.
            ParamList.Clear();
            BinaryFormatter bf = new BinaryFormatter { Binder = new ParamFileBinder() };
            try
            {

                ZipInputStream s = new ZipInputStream(stream);
                s.Password = zipPassword;
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    MemoryStream ms = new MemoryStream();
                    byte[] data = new byte[2048];

                    // Read in each block from the ZipInputStream passing it to the MemoryStream.
                    int size = s.Read(data, 0, data.Length);
                    while (size > 0)
                    {
                        ms.Write(data, 0, size);
                        size = s.Read(data, 0, data.Length);
                    }
                    ms.Position = 0;
                    if (Path.GetFileName(theEntry.Name) == "info")
                    {
                        ParamList.Info = (cParamList.sInfo)bf.Deserialize(ms);
                    }
                    else
                    {
                        try
                        {
                            // The inner catch lets a single bad parameter entry be dropped without
                            // aborting the whole load.
                            cParametr param = (cParametr)bf.Deserialize(ms);
                            ParamList.Add(param);
                        }
                        catch (Exception)
                        {

                        }
                    }

                }
                s.Close();
                s.Dispose();
                if (ParamList.Info.Wersja == null)
                    ParamList.Info.Wersja = new Version(0, 0, 0, 0);
            }
            catch (Exception)
            {
                ParamList = null;
            }
        }
        public void LoadFromFile(String file)
        {
            // The using block closes the file stream even when loading fails.
            using (FileStream fs = File.OpenRead(file))
                LoadFromStream(fs);
        }
        /// <summary>
        /// Writes the info entry first and then one entry per parameter, in list order; loading
        /// reads back every entry not named info as a parameter, so only the order matters, not the
        /// names.
        /// </summary>
        public void SaveToFile(String file)
        {
            ZipOutputStream s = new ZipOutputStream(File.Create(file));

            s.Password = zipPassword;
            
            s.PutNextEntry(new ZipEntry("info"));
            {
                MemoryStream ms = new MemoryStream();
                BinaryFormatter bf = new BinaryFormatter();
                // No binder is set when saving, because a binder only affects which types are
                // created on reading.
                bf.Serialize(ms, ParamList.Info);
                byte[] data = ms.ToArray();
                s.Write(data,0,data.Length);
            }

            for (int Index = 0; Index < ParamList.Count; Index++)
            {
                s.PutNextEntry(new ZipEntry("param_" + Index + ".param"));
                {
                    MemoryStream ms = new MemoryStream();
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, ParamList[Index]);
                    byte[] data = ms.ToArray();
                    s.Write(data, 0, data.Length);
                }
            }
            // Finish writes the zip's closing directory before the stream is closed.
            s.Finish();
            s.Close();
        }

        private SynchronizationContext syncContext = null;

        /// <summary>
        /// Does nothing when the event has no subscribers. Otherwise the handler is queued
        /// asynchronously on the captured context and runs later, not inside the caller.
        /// </summary>
        protected void PostCallback<A>(GenericEventHandler<A> handler, A args)
        {
            if (handler == null) return;
            this.syncContext.Post((state) =>
            {
                handler(this, args);
            }, null);
        }
        public delegate void GenericEventHandler<A>(object sender, A args);

        #region Events
        public event GenericEventHandler<EventArgs> ParamChanged;
        public event GenericEventHandler<EventArgs> OperationCompleted;
        public event GenericEventHandler<EventArgs> Error;

        #endregion // Events

        /// <summary>
        /// The same password is used for writing and reading, so saved files open only with it.
        /// </summary>
        private string zipPassword = "123";

        /// <summary>
        /// A parameter file holds only the program's own types, Version and IPAddress; any other
        /// type that a file names is refused before it is built.
        /// </summary>
        private class ParamFileBinder : SerializationBinder
        {
            /// <summary>
            /// Allows only types from the cParamList assembly, Version and IPAddress. Anything
            /// else, or a type that cannot be resolved, throws SerializationException: on load that
            /// drops one parameter entry or, for the info entry, the whole list.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type t = Type.GetType(typeName + ", " + assemblyName);
                if (t != null && (t.Assembly == typeof(cParamList).Assembly || t == typeof(Version) || t == typeof(System.Net.IPAddress)))
                    return t;
                throw new SerializationException("Niedozwolony typ w pliku parametrów: " + typeName);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            this.dallemex.CommandCompleted -= new dalleMex.GenericEventHandler<dalleMex.CommandCompletedEventArgs>(dallemex_CommandCompleted);
        }

        #endregion
    }


}
