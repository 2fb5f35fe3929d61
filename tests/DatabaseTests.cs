using System;
using System.Data;
using System.Data.Odbc;
using RenvaVik.Base;
using Xunit;

/// <summary>
/// Against the PostgreSQL that tests/run.sh starts, with the user and database it makes for them.
/// </summary>
public class DatabaseTests
{
    const string Host = "127.0.0.1", Base = "norrinia", User = "norrinia", Password = "norrinia";

    [Fact]
    public void J23_PostgreSQL_over_ODBC()
    {
        using (PostgreSQL db = new PostgreSQL(Host, Base, User, Password))
        {
            Assert.True(db.IsAlive());
            db.ExecSQL("DROP TABLE IF EXISTS j23; CREATE TABLE j23 (id int, name varchar(20), value float8)");
            db.ExecSQL("INSERT INTO j23 VALUES (1, 'jeden', 1.5), (2, 'dwa', 2.5)", 10);
            DataTable t = null;
            db.ExecSQL("SELECT * FROM j23 ORDER BY id", ref t);
            Assert.Equal(2, t.Rows.Count);
            Assert.Equal("dwa", t.Rows[1]["name"]);
            Assert.Equal(2.5, t.Rows[1]["value"]);
            Assert.Equal(2L, Convert.ToInt64(db.ExecSQLScalar("SELECT count(*) FROM j23")));
            using (PostgreSQL clone = (PostgreSQL)db.Clone())
                Assert.Equal("jeden", clone.ExecSQLScalar("SELECT name FROM j23 WHERE id = 1"));
            Assert.Throws<OdbcException>(() => db.ExecSQL("SELECT * FROM no_such_table"));
        }
        Assert.False(new PostgreSQL(Host, Base, User, "zle").IsAlive());
    }

    [Fact]
    public void J24_MsSQL_against_its_stand_in()
    {
        using (Stand server = new Stand("MsSqlServer.exe", "port=0", "pgserver=" + Host))
        {
            string address = "127.0.0.1," + server.Ports["mssql"];
            using (MsSQL db = new MsSQL(address, Base, User, Password, "norriNia"))
            {
                Assert.True(db.IsAlive());
                string text;
                Assert.True(db.IsAlive(out text) && db.IsAlive(out text), text);
                db.ExecSQL("DROP TABLE IF EXISTS j24; CREATE TABLE j24 (id int, name varchar(20), value float8, big bigint, ok boolean, at timestamp)");
                db.OpenDataBase();
                Assert.True(db.IsAlive());
                db.ExecSQL("INSERT INTO j24 VALUES (1, 'jeden', 1.5, 5000000000, true, '2026-12-05 14:30:15'), (2, NULL, 2.5, 1, false, NULL)");
                DataTable t = null;
                db.ExecSQL("SELECT * FROM j24 ORDER BY id", ref t);
                db.CloseDataBase();
                Assert.Equal(2, t.Rows.Count);
                Assert.Equal("jeden", t.Rows[0]["name"]);
                Assert.Equal(DBNull.Value, t.Rows[1]["name"]);
                Assert.Equal(2.5, t.Rows[1]["value"]);
                Assert.Equal(5000000000L, t.Rows[0]["big"]);
                Assert.Equal(true, t.Rows[0]["ok"]);
                Assert.Equal(new DateTime(2026, 12, 5, 14, 30, 15), t.Rows[0]["at"]);
                Assert.Equal(2, db.ExecSQLScalar("SELECT count(*) FROM j24"));
                Assert.True(db.Exist_Table("j24"));
                Assert.False(db.Exist_Table("no_such_table"));
                Assert.True(db.Exist_Table_Column("j24", "name"));
                Assert.False(db.Exist_Table_Column("j24", "none"));
                Assert.Throws<System.Data.SqlClient.SqlException>(() => db.ExecSQL("SELECT * FROM no_such_table"));
                Assert.True(db.ChangeDataBase(Base));
                Assert.False(db.ChangeDataBase("no_such_base"));
                using (MsSQL clone = (MsSQL)db.Clone())
                    Assert.Equal("jeden", clone.ExecSQLScalar("SELECT name FROM j24 WHERE id = 1"));
                using (MsSQL fromString = new MsSQL(db.GetConnectionString()))
                using (MsSQL clone = (MsSQL)fromString.Clone())
                    Assert.Equal(2, clone.ExecSQLScalar("SELECT count(*) FROM j24"));
                Assert.Equal(2, db.ExecSQLScalar("SELECT count(*) FROM j24"));
            }
            Assert.False(new MsSQL(address, Base, User, "zle").IsAlive());
        }
    }
}
