/*
 * Uploads a zipped set of files to the controller over the HTTP connection on a background thread,
 * and reports progress, log lines, errors and completion through events. Start checks the
 * connection type and launches thMain. When ZipData is empty, thMain downloads an XML descriptor
 * and then the zip. It unpacks each file entry into memory and passes it to the cHttpFileOperation
 * instance for upload. Every event goes through PostCallback to the synchronization context
 * captured at construction. Abort sets a flag that the worker checks before each entry, and also
 * aborts a running thread.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using norriNia.FileOperation;
using norriNia.CFG;
using norriNia.Command;
using ICSharpCode;
using ICSharpCode.SharpZipLib.Zip;

namespace norriNia.CFG
{
	public class cUpgradeWWW
	{
		cHttpFileOperation fo;
		Thread th;
		bool _Abort;
		int StepC;
		List<cFile> Lista = new List<cFile>();
		int StepAll = 100;
		/// <summary>
		/// Setting this before Start skips the download. After a download it keeps the archive, so
		/// a later Start reuses it.
		/// </summary>
		public byte[] ZipData;

		System.Threading.SynchronizationContext syncContext;

		public cUpgradeWWW()
		{
			// Captured on the constructing thread so that events raised on the worker are posted
			// back to it; when it is null, handlers run on the worker.
			syncContext = System.Threading.SynchronizationContext.Current;

			fo = new cHttpFileOperation();
			fo.FilePartUploaded += new cHttpFileOperation.GenericEventHandler<EventArgs>(fo_FilePartUploaded);
			fo.OperationError += new cHttpFileOperation.GenericEventHandler<cHttpFileOperation.OperationErrorEventArgs>(fo_OperationError);
			fo.OperationComplete += new cHttpFileOperation.GenericEventHandler<cHttpFileOperation.OperationCompleteEventArgs>(fo_OperationComplete);
		}

		void fo_OperationComplete(object sender, cHttpFileOperation.OperationCompleteEventArgs args)
		{
		}

		void fo_OperationError(object sender, cHttpFileOperation.OperationErrorEventArgs args)
		{
		}

		void fo_FilePartUploaded(object sender, EventArgs args)
		{
			// Relays each uploaded part so listeners can refresh ItemPercentComplette.
			PostCallback(OperationPart, EventArgs.Empty);
		}

		public void Start()
		{
			_Abort = false;

			// This runs on the caller's thread, so a wrong connection type throws from Start
			// before any worker exists.
			if (Static.mainConfig.Connection.ConnectionType != CFG.mainConfig.sConnection.eConnectionType.HTTP)
			{
				throw new Exception("Wybrany interfejs nie umożliwia aktualizacji strony WWW sterownika !");
			}

			th = new Thread(new ThreadStart(thMain));
			th.Start();
		}

		public void Abort()
		{
			_Abort = true;
			if (th != null)
			{
				if (th.ThreadState == System.Threading.ThreadState.Running)
					th.Abort();
				th = null;
			}
		}

		void thMain()
		{
			try
			{
				Lista.Clear();

				if (ZipData == null)
				{
					Log(eLogType.Info, "Sprawdzam dostępne aktualizację...");
					//pobranie info o pliku
					WebClient wc = new WebClient();
					var in_XmlData = wc.DownloadData("http://go.updates.example/link/" + Static.mainConfig.Main.UpdateWWWXml + "/Updater");

					System.IO.MemoryStream in_Memory = new System.IO.MemoryStream(in_XmlData);
					System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
					xml.Load(in_Memory);
					in_Memory.Dispose();

					Version verStr = new Version();

					if (xml.GetElementsByTagName("versionSTR").Count > 0)
					{
						verStr = new Version(xml.GetElementsByTagName("versionSTR")[0].InnerText);
					}

					// The hash becomes the key of the second download, which returns the zip
					// itself.
					string hash = xml.GetElementsByTagName("hash")[0].InnerText;

					Log(eLogType.Info, "Pobieram plik z aktualizacją... Wersja: " + xml.GetElementsByTagName("version")[0].InnerText);

					ZipData = wc.DownloadData("http://go.updates.example/link/" + hash + "/Updater");
					
					Log(eLogType.Info, "Pobieranie pliku zakończone.");
				}

				var zipMemStream = new MemoryStream(ZipData);
				ZipInputStream s = new ZipInputStream(zipMemStream);

				// Progress counts compressed bytes, because StepC later takes the zip stream's
				// Position. For example, a 200000-byte archive read up to 50000 reports 25
				// percent.
				StepAll = ZipData.Length;

				ZipEntry theEntry;
				while ((theEntry = s.GetNextEntry()) != null)
				{
					if (theEntry.IsDirectory)
						continue;

					// The flag is checked only here, between entries.
					if (_Abort)
						throw new Exception("Operacja przerwana.");

					string directoryName = Path.GetDirectoryName(theEntry.Name);
					string fileName = Path.GetFileName(theEntry.Name);

					// Each entry is fully decompressed in 2048-byte chunks first, because the
					// upload takes a complete byte array.
					MemoryStream mems = new MemoryStream();
					byte[] data = new byte[2048];
					int size;
					size = s.Read(data, 0, data.Length);
					while (size > 0)
					{
						mems.Write(data, 0, size);
						size = s.Read(data, 0, data.Length);
					}

					mems.Position = 0;

						int attempt = 0;
					// At most three attempts are made. Repeating needs LastStatus to hold false,
					// so a null status ends the loop after one try.
					do
					{
						attempt++;
						Log(eLogType.Info, "Wgrywanie pliku: " + theEntry.Name + ", Próba: " + attempt.ToString() + "/" + 3);
						fo.UploadData(theEntry.Name, mems.ToArray(), true);
						if (fo.LastStatus.Value == false)
							Log(eLogType.Warring, "Błąd podczas wgrywania pliku.");
					} while (attempt < 3 && (fo.LastStatus.HasValue && fo.LastStatus.Value == false));

					// Throwing here skips the remaining entries and reports OperationError instead
					// of completion.
					if (attempt >= 3 && fo.LastStatus.HasValue && fo.LastStatus.Value == false)
					{
						string message = "Nieudana próba wgrania pliku: " + theEntry.Name + " po " + 3.ToString() + " próbach. Operacja przerwana.";
						Log(eLogType.Error, message);
						throw new Exception(message);
					}

					StepC = (int)s.Position;
					PostCallback(OperationPart, EventArgs.Empty);
				}

				s.Close();
				PostCallback(OperationPart, EventArgs.Empty);

				Log(eLogType.Info, "Aktualizacja zakończona.");
				PostCallback(OperationComplette, EventArgs.Empty);
			}
			catch (Exception e)
			{
				// Every failure, including the abort message and download or XML errors, reaches
				// OperationError with the full exception text.
				LogEventArgs errorArgs = new LogEventArgs();
				errorArgs.Text = e.ToString();
				errorArgs.Type = eLogType.Error;
				PostCallback(OperationError, errorArgs);
			}
		}

		private void Log(eLogType Type, string Text)
		{
			PostCallback(LogLine, new LogEventArgs(Type, Text));
		}

		public int ItemPercentComplette
		{
			get
			{
				return fo.PercentComplette;
			}
		}

		public int PercentComplette
		{
			get
			{
				// StepAll starts at 100 and becomes the zip length, so zero arises only from an
				// empty archive. The result is clamped to 0..100.
				if (StepAll != 0)
				{
					int percent = (int)((double)StepC / (double)StepAll * 100f);

					if (percent < 0)
						return 0;

					if (percent > 100)
						return 100;

					return percent;
				}
				else
					return 0;
			}
		}

		public enum eStatus : int
		{
			Idle = 0,
		}

		public delegate void GenericEventHandler<A>(Object sender, A args);

		public event GenericEventHandler<EventArgs> OperationComplette;

		public event GenericEventHandler<LogEventArgs> OperationError;

		public class LogEventArgs : EventArgs
		{
			public eLogType Type;
			public string Text;

			public LogEventArgs()
			{
			}

			public LogEventArgs(eLogType Type, string Text)
			{
				this.Type = Type;
				this.Text = Text;
			}
		}


		public event GenericEventHandler<EventArgs> OperationPart;

		public event GenericEventHandler<LogEventArgs> LogLine;

		/// <summary>
		/// With a context the handler is queued and the worker continues; without one it runs
		/// inline. If there is no subscriber, nothing is raised.
		/// </summary>
		protected void PostCallback<A>(GenericEventHandler<A> handler, A args)
		{
			if (handler == null) return;

			if (syncContext != null)
			{
				syncContext.Post(delegate { handler(this, args); }, null);
			}
			else
			{
				handler(this, args);
			}
		}

		private class cFile
		{
			public bool Delete = false;
			public bool Copy = false;
			public string Remote = "";
			public string Lokal = "";
			public byte[] DataFile = new byte[] { };
		}
	}
}
