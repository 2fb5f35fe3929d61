/*
 * Runs SQL against an Access database file through the Jet OLE DB provider, over one connection
 * that each call opens and closes again. Both ExecSQL overloads return true on success. On an
 * OleDbException they show its message in a message box and return false; other exceptions pass to
 * the caller.
 */
using System;
using System.Data.OleDb;
using System.Data;

namespace RenvaVik.Base
{
    public class Access
    {
        private OleDbConnection con;

        public Access(string File)
        {
            this.con = new OleDbConnection();
            // Only the data source comes from the argument; every other connection setting is
            // fixed.
            this.con.ConnectionString = "Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Registry Path=;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Database Password=;Data Source=" + File + ";Password=;Jet OLEDB:Engine Type=5;Jet OLEDB:Global Bulk Transactions=1;Provider=\"Microsoft.Jet.OLEDB.4.0\";Jet OLEDB:System database=;Jet OLEDB:SFP=False;Extended Properties=;Mode=Share Deny None;Jet OLEDB:New Database Password=;Jet OLEDB:Create System Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;User ID=Admin;Jet OLEDB:Encrypt Database=False";
        }

        public bool ExecSQL(string SQL, ref DataTable tabela)
        {
            try
            {
                // The caller must pass an existing table. It is cleared, and then the reference is
                // replaced by the new table filled from the query under the name "wynik".
                tabela.Clear();
                con.Open();
                OleDbDataAdapter adapter = new OleDbDataAdapter(SQL, con);
                DataSet ds = new DataSet("baza");
                adapter.Fill(ds, "wynik");
                tabela = ds.Tables["wynik"];
                con.Close();
                return true;
            }
            catch (OleDbException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {
                // Closing again after an explicit close has no effect in ADO.NET, and it covers
                // the error path.
                con.Close();
            }


        }

        public bool ExecSQL(string SQL)
        {
            try
            {
                con.Open();
                OleDbCommand cmd = new OleDbCommand(SQL, con);
                cmd.ExecuteNonQuery();
                con.Close();
                cmd.Dispose();
                return true;
            }
            catch (OleDbException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {
                con.Close();
            }
        }
    }
}
