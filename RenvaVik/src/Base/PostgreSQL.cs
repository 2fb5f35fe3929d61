/*
 * Runs SQL on a PostgreSQL server through either OLE DB or ODBC, chosen by the OleDb flag when the
 * object is built. Init creates only the matching connection. Every query method opens it on first
 * use and leaves it open for later calls, so one instance keeps one session until Dispose closes
 * it. Provider errors are not caught here and reach the caller, except in IsAlive. Clone gives a
 * second, independent connection with the same settings.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;

namespace RenvaVik.Base
{
    public class PostgreSQL : ICloneable, IDisposable
    {
        /// <summary>
        /// These public fields are read only by Init and Clone, so changing them later does not
        /// affect the existing connection.
        /// </summary>
        public String Server;
        public String DataBase;
        public String User;
        public String Password;
        public Boolean OleDb;

        OdbcConnection Odbc_con;
        OleDbConnection OleDb_con;

        public PostgreSQL(String Server, String DataBase, String User, String Password, Boolean OleDb)
        {
            this.Server = Server;
            this.DataBase = DataBase;
            this.User = User;
            this.Password = Password;
            this.OleDb = OleDb;
            Init();
        }

        /// <summary>
        /// OleDb keeps its default of false, so this constructor always uses ODBC.
        /// </summary>
        public PostgreSQL(String Server, String DataBase, String User, String Password)
        {
            this.Server = Server;
            this.DataBase = DataBase;
            this.User = User;
            this.Password = Password;
            this.Init();
        }

        private void Init()
        {
            // Init runs once from the constructors and leaves the other connection field null;
            // each method checks OleDb to pick the same connection.
            if (OleDb == true)
                OleDb_con = new OleDbConnection("Provider=PostgreSQL OLE DB Provider;Data Source=" + this.Server + ";" + "location=" + this.DataBase + ";" + "User ID=" + this.User + ";" + "password=" + this.Password + ";" + "timeout=10000;");
            else
            {
                // Driver={PostgreSQL Unicode} ~ UTF8
                Odbc_con = new OdbcConnection("Driver={PostgreSQL Unicode};" +
                                              "Server=" + this.Server + ";" +
                                              "Port=5432;" +
                                              "Database=" + this.DataBase + ";" +
                                              "Uid=" + this.User + ";" +
                                              "Pwd=" + this.Password + ";" +
                                              "timeout=30;");

                Odbc_con.ConnectionTimeout = 30;
            }
        }

        public Boolean IsAlive()
        {
            try
            {
                // Any exception, including a failed open, counts as not alive; a successful check
                // leaves the connection open.
                ExecSQL("SELECT now();");
                return true;
            }
            catch
            {
                return false;
            }
        }


        public object ExecSQLScalar(string SQL)
        {
            if (OleDb)
            {
                if (OleDb_con.State != ConnectionState.Open)
                    OleDb_con.Open();

                OleDbCommand command = new OleDbCommand(SQL, OleDb_con);
                // Returns the first column of the first row, or null when the query returns no
                // rows.
                return command.ExecuteScalar();
            }
            else
            {
                if (Odbc_con.State != ConnectionState.Open)
                    Odbc_con.Open();

                OdbcCommand command = new OdbcCommand(SQL, Odbc_con);
                return command.ExecuteScalar();
            }
        }


        public void ExecSQL(string SQL, ref DataTable tabela)
        {
            // Uses a default timeout of 30 seconds.
            ExecSQL(SQL, ref tabela, 30);
        }

        public void ExecSQL(string SQL, ref DataTable tabela, int TimeOut)
        {
            // A null table is allowed. The rows of a passed table are cleared, but the reference
            // is then replaced by the freshly filled table, so the caller ends up holding a new
            // object.
            if (tabela == null) tabela = new DataTable();

            tabela.Clear();

            if (OleDb)
            {
                if (OleDb_con.State != ConnectionState.Open) OleDb_con.Open();

                DataSet ds = new DataSet();
                OleDbDataAdapter adapter = new OleDbDataAdapter(SQL, OleDb_con);
                OleDbCommandBuilder cmb = new OleDbCommandBuilder(adapter);
                // Fill runs only the select command, so that is the one that needs the timeout;
                // the ODBC branch checks each command for null before setting it.
                adapter.SelectCommand.CommandTimeout = TimeOut;
                adapter.Fill(ds, "table");

                tabela = ds.Tables[0];
                adapter.Dispose();
            }
            else
            {
                if (Odbc_con.State != ConnectionState.Open) Odbc_con.Open();

                DataSet ds = new DataSet();
                OdbcDataAdapter adapter = new OdbcDataAdapter(SQL, Odbc_con);
                OdbcCommandBuilder cmb = new OdbcCommandBuilder(adapter);

                if (adapter.SelectCommand != null)
                    adapter.SelectCommand.CommandTimeout = TimeOut;
                if (adapter.UpdateCommand != null)
                    adapter.UpdateCommand.CommandTimeout = TimeOut;
                if (adapter.InsertCommand != null)
                    adapter.InsertCommand.CommandTimeout = TimeOut;
                if (adapter.DeleteCommand != null)
                    adapter.DeleteCommand.CommandTimeout = TimeOut;

                adapter.Fill(ds, "table");

                tabela = ds.Tables[0];
                adapter.Dispose();
            }
            if (tabela == null)
                throw new Exception("tabela is null (2) !!!!");
        }

        /// <summary>
        /// For statements without a result set; the timeout is in seconds.
        /// </summary>
        public void ExecSQL(string SQL, int TimeOut)
        {
            if (OleDb)
            {
                if (OleDb_con.State != ConnectionState.Open) OleDb_con.Open();

                OleDbCommand cmd = new OleDbCommand(SQL, OleDb_con);
                cmd.CommandTimeout = TimeOut;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            else
            {
                if (Odbc_con.State != ConnectionState.Open) Odbc_con.Open();

                OdbcCommand cmd = new OdbcCommand(SQL, Odbc_con);
                cmd.CommandTimeout = TimeOut;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        public void ExecSQL(string SQL)
        {
            ExecSQL(SQL, 30);
        }


        public object Clone()
        {
            // The password is copied too, so the clone can log in on its own.
            return new PostgreSQL(this.Server, this.DataBase, this.User, this.Password, this.OleDb);
        }


        public void Dispose()
        {
            // Closes whichever connection Init created, using the same OleDb test as the query
            // methods.
            if (OleDb)
            {
                OleDb_con.Close();
                OleDb_con.Dispose();
            }
            else
            {
                Odbc_con.Close();
                Odbc_con.Dispose();
            }
        }
    }
}
