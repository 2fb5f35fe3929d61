/*
 * Wraps one SqlConnection to a SQL Server database, built from server, database, user and password
 * or from a ready connection string. Queries either reuse a connection that OpenDataBase left open
 * or open and close it around each call, as the isOpen flag decides. The ExecSQL overloads fill a
 * DataTable or run a non-query under a lock, and on a SqlException with a closed or broken
 * connection they reopen and run the statement again. Static and helper methods make their own
 * connections to master to list databases and read file paths.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace RenvaVik.Base
{
	/// <summary>
	/// Summary description for MsSQL.
	/// </summary>
	public class MsSQL: ICloneable, IDisposable
	{
		/// <summary>
		/// Win32 Beep from Kernel32: frequency in hertz, duration in milliseconds.
		/// </summary>
		[DllImport("Kernel32.dll")]
		public static extern bool Beep(int dwFreq, int dwDuration);

		/// <summary>
		/// This is Connection object for Microsoft SQL Server
		/// </summary>
		public string sServer, sDataBase, sUser, sPassword , sApplicationName ;
		/// <summary>
		/// The one connection used by every instance query method.
		/// </summary>
		public SqlConnection con;
		/// <summary>
		/// Set by OpenDataBase and cleared by CloseDataBase; while false, ExecSQLScalar and ExecSQL
		/// close the connection after each call.
		/// </summary>
		private bool isOpen;
		private string  sLogPath = "";
		/// <summary>
		/// Taken by the ExecSQL overloads around adapter fills and commands; ExecSQLScalar does not
		/// take it.
		/// </summary>
		private object QueryLock = new Object();
		/// <summary>
		/// The string as built or passed in; GetConnectionString returns it and Clone and
		/// ChangeDataBase rely on it.
		/// </summary>
		private string SqlConStr="";
		public bool ReQueryAfterError;
		public int ConTimeOut=1000;

		public MsSQL(string Server, string DataBase, string User, string Password)
		{
			sServer = Server;
			sDataBase = DataBase;
			sUser = User;
			sPassword =	Password;
			sApplicationName = "No Name";
			con = new SqlConnection();
			// SQL Server authentication (Trusted_Connection = False) with an 8-second connect
			// timeout; values are concatenated as given.
			SqlConStr="Server = "+ Server+"; Database = "+DataBase+"; User ID = "+User+"; Password = "+Password+"; Trusted_Connection = False; Connect Timeout = 8;";
			con.ConnectionString=SqlConStr;
			isOpen = false;
		}
		public MsSQL(string Server, string DataBase, string User, string Password,string AplicationName)
		{
			sServer = Server;
			sDataBase = DataBase;
			sUser = User;
			sPassword = Password;
			sApplicationName = AplicationName;
			con = new SqlConnection();
			// Same as the four-argument form, with Application Name placed first.
			SqlConStr="Application Name="+AplicationName+";Server = "+ Server+"; Database = "+DataBase+"; User ID = "+User+"; Password = "+Password+"; Trusted_Connection = False;Connect Timeout = 8;";
			con.ConnectionString=SqlConStr;
			isOpen = false;
		}
		public MsSQL(string Server, string DataBase, string User, string Password,string AplicationName , bool Asynchronous)
		{
			sServer = Server;
			sDataBase = DataBase;
			sUser = User;
			sPassword =	Password;
			sApplicationName = AplicationName ;
			con = new SqlConnection();
			// This form sets no Connect Timeout, so the provider default applies.
			SqlConStr=(Asynchronous?"Asynchronous Processing=true;":"")+"Application Name="+AplicationName+";Server = "+ Server+"; Database = "+DataBase+"; User ID = "+User+"; Password = "+Password+"; Trusted_Connection = False;";
			con.ConnectionString=SqlConStr;
			isOpen = false;
		}
		/// <summary>
		/// sServer and the other fields stay null here, which Clone checks.
		/// </summary>
		public MsSQL(string StringConnection)
		{
			con = new SqlConnection();
			SqlConStr=StringConnection;
			con.ConnectionString=StringConnection;
			isOpen = false;
		}
		public string GetConnectionString()
		{
			return SqlConStr;
		}
		public void LogPath(string Path)
		{
			sLogPath = Path;
		}
		/// <summary>
		/// Probes the server by opening and closing a closed connection; any exception gives false.
		/// </summary>
		public bool IsAlive()
		{
			try
			{
				// A connection already open, as after OpenDataBase, is left as it is.
				if (con.State != ConnectionState.Open)
				{
					con.Open();
					con.Close();
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
		public bool IsAlive(out string ErrorText)
		{
			try
			{
				if (con.State != ConnectionState.Open)
				{
					con.Open();
					con.Close();
				}
				ErrorText = "Połączenie nawiązane.";
				return true;
			}
			catch(Exception e)
			{
				ErrorText = e.Message;
				return false;
			}
		}

		public static string TestConnectMessage = "";

		/// <summary>
		/// Uses its own connection to master and returns the name column of every sysdatabases row;
		/// on any error it shows a message box and returns an empty array.
		/// </summary>
		public static string[] ListAvailableDatabases(string Serwer, string Login, string Pass)
		{
			try
			{
				DataTable T = new DataTable();
				T.Clear();
				SqlConnection con = new SqlConnection();
				con.ConnectionString="packet size=4096;user id="+Login+";application name=wiz;data source="+Serwer+";password="+Pass+";persist security info=False;initial catalog=master";
				con.Open();
				SqlDataAdapter DA = new SqlDataAdapter("SELECT * FROM master..sysdatabases",con);
				DataSet ds = new DataSet();
				DA.Fill( ds , "tabelka");
				T =ds.Tables["tabelka"];
				DA.Dispose();
				string[] ret = new string[T.Rows.Count];
				for (int i=0;i<T.Rows.Count;i++)
				{
					ret[i]=T.Rows[i]["name"].ToString();
				}
				
				return ret;
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
				return new string[0];
			}
		}

		public bool Exist_Table(string table)
		{
			// Single quotes are doubled so the name stays one literal, and null is searched as an
			// empty name.
			return (int)ExecSQLScalar(@"select count(*) from INFORMATION_SCHEMA.tables where table_name = '"+ (table ?? "").Replace("'","''")+"'")>0;
		}

		public bool Exist_Table_Column(string table, string column)
		{
			return (int)ExecSQLScalar(@"select count(*) from INFORMATION_SCHEMA.columns where table_name = '"+ (table ?? "").Replace("'","''")+"' and column_name = '"+(column ?? "").Replace("'","''") +"'")>0;
		}
		
		public void OpenDataBase()
		{
			isOpen=true;
			con.Open();
		}

		public void CloseDataBase()
		{
			isOpen=false;
			con.Close();
		}

		public bool ChangeDataBase(string DataBase)
		{
			// jeœli wszystko posz³o jak nale¿y
			// The string is kept as set: once the connection has opened, ConnectionString no longer
			// holds the password, so restoring from it would leave a connection that cannot open.
			string previous=SqlConStr;
			try
			{
				con.Close();
				con.ConnectionString = SqlConStr ="packet size=4096;user id="+sUser+";data source="+sServer+";password="+sPassword+";persist security info=False;initial catalog="+DataBase;
				con.Open();
				// Only updated after Open succeeds, so on failure Clone still uses the old name.
				sDataBase = DataBase;
				return true;
			}
			catch
			{
				con.ConnectionString = SqlConStr = previous;
				return false;
			}
		}

		public ConnectionState StanPolaczenia()
		{
			return con.State;
		}

		/// <summary>
		/// Returns the first column of the first row, or null for no rows; it has no lock and no
		/// reopen step.
		/// </summary>
		public object ExecSQLScalar(string SQL)
		{
			if (con.State!=ConnectionState.Open)
				con.Open();
			SqlCommand com = new SqlCommand(SQL,con);
			object ret = com.ExecuteScalar();
			com.Dispose();
			if (isOpen==false)
				con.Close();
			return ret;
		}

		public void ExecSQL(string SQL, ref DataTable tabela)
		{
			ExecSQL(SQL, ref tabela, 30);
		}

		/// <summary>
		/// TimeOut is in seconds; the overloads without it pass 30.
		/// </summary>
		public void ExecSQL(string SQL, ref DataTable tabela, int TimeOut)
		{
			if (tabela==null)
				tabela=new DataTable();

			// The caller's table is emptied, then the reference is replaced by the new DataSet's
			// table, so a null argument comes back as a filled table.
			tabela.Clear();
			if (con.State!=ConnectionState.Open)
				con.Open();
			try 
			{	
				DataSet DS;
				SqlDataAdapter ada;
				SqlCommandBuilder bul;
				lock(QueryLock) 
				{
					DS = new DataSet();
					ada = new SqlDataAdapter(SQL,con);
					bul = new SqlCommandBuilder(ada);
					ada.SelectCommand.CommandTimeout=TimeOut;
					ada.Fill(DS, "table");
					tabela=DS.Tables[0];
					ada.Dispose();
					bul.Dispose();
				}
			}
			catch(SqlException e)
			{
				// Only a dropped connection leads to reopening and rerunning; other SQL errors are
				// rethrown.
				if (con.State==ConnectionState.Closed || con.State==ConnectionState.Broken)
				{
					con.Open();
					ExecSQL(SQL, ref tabela, TimeOut);
				}
				else throw e;
			}
			if (isOpen==false)
				con.Close();
		}

		public void ExecSQL(string SQL, int TimeOut)
		{
			if (con.State!=ConnectionState.Open)
				con.Open();
			try 
			{
				SqlCommand scdm;
				lock(QueryLock) 
				{
					scdm = new SqlCommand(SQL,con);
					scdm.CommandTimeout=TimeOut;
					scdm.ExecuteNonQuery();
					scdm.Dispose();
				}
			}
			catch(SqlException e)
			{
				if (con.State==ConnectionState.Closed || con.State==ConnectionState.Broken)
				{
					con.Open();
					ExecSQL(SQL,TimeOut);
				}
				else throw e;
			}
			if (isOpen==false)
				con.Close();
		}


		public void ExecSQL(string SQL)
		{
			ExecSQL(SQL , 30);
		}

		/// <summary>
		/// Reads the master file path through a second instance on master and cuts after the last
		/// backslash, e.g. "C:\Data\master.mdf" gives "C:\Data\".
		/// </summary>
		public string DefaultDataDirectory()
		{
			/* Zwraca œcie¿kê domyœln¹ katalogu z danymi */
			MsSQL SQL = new MsSQL(sServer,"master",sUser,sPassword);
			string D = (string)SQL.ExecSQLScalar("SELECT filename FROM sysaltfiles WHERE name = 'master'");
			D=D.Substring(0,D.LastIndexOf("\\")+1);
			return D;
		}
		/// <summary>
		/// RESTORE FILELISTONLY lists the backup's files; the row whose LogicalName equals Baza
		/// gives the folder of its PhysicalName, and no matching row throws on the [0] index.
		/// </summary>
		public string DataDirectoryFromArch(string Plik, string Baza)
		{
			// zwraca z pliku archiwum backapu, katalog, w którym plik by zosta³ stworzony, gdyby zosta³ odtworzony
			MsSQL SQL = new MsSQL(sServer,"master",sUser,sPassword);
			DataTable T = new DataTable();
			SQL.ExecSQL("RESTORE FILELISTONLY FROM disk = '"+(Plik ?? "").Replace("'","''")+"'",ref T);
	
			string D=T.Select("LogicalName = '"+Baza+"'")[0]["PhysicalName"].ToString();
			
			D=D.Substring(0,D.LastIndexOf("\\")+1);
			return D;
		}
		/// <summary>
		/// The copy has its own unopened connection and isOpen false.
		/// </summary>
		public object Clone()
		{
			// One made from a connection string has no server, database or user: it is cloned from the string.
			return sServer == null ? new MsSQL(SqlConStr) : new MsSQL(this.sServer,this.sDataBase,this.sUser,this.sPassword,this.sApplicationName);
		}

		public void Dispose ()
		{
			con.Close();
			con.Dispose();
		}
	}
}
