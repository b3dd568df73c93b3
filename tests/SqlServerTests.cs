/*
 * Runs SqlServer's calls, with plain SQL, SqlServerPara and SqlServerPara2 input, against the TDS
 * server that the shared Site fixture starts on a SQLite file. All tests share that Site and its
 * one SqlServer object, so each test creates its own table, and each failing statement names a
 * different missing table so the last line of the day's error log can be matched to it. Failures
 * are seen through a false, zero or empty result and that log line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace DataBase.Tests
{
    /// <summary>
    /// Every SqlServer job, through the SQL Server stand-in that Site starts.
    /// </summary>
    [Collection("Site")]
    public class SqlServerTests
    {
        private Site site;
        private SqlServer db;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and gives its
        /// thread the HttpContext that Site.Request creates, while the SqlServer object stays the
        /// same for all of them.
        /// </summary>
        public SqlServerTests(Site site)
        {
            this.site = site;
            db = site.Db;
            site.Request();
        }

        [Fact]
        public void BatchCommitsAllOrRollsBackAllAndLogs()
        {
            Assert.True(db.ExecuteSql(new[] { "CREATE TABLE Batch (Name nvarchar(50))", "INSERT INTO Batch VALUES ('a')" }));
            Assert.True(db.ExecuteSql(new List<string> { "INSERT INTO Batch VALUES ('b')", "INSERT INTO Batch VALUES ('c')" }));
            // Both failing batches begin with an insert of 'd' that works; the final count of 3
            // ('a', 'b' and 'c') shows that each 'd' was undone along with its failing partner.
            Assert.False(db.ExecuteSql(new[] { "INSERT INTO Batch VALUES ('d')", "INSERT INTO Missing1 VALUES ('e')" }));
            Assert.Contains("no such table: Missing1", site.Log().Last());
            Assert.False(db.ExecuteSql(new List<string> { "INSERT INTO Batch VALUES ('d')", "INSERT INTO Missing2 VALUES ('e')" }));
            Assert.Contains("no such table: Missing2", site.Log().Last());
            Assert.Equal(3, db.Scalar("SELECT COUNT(1) FROM Batch"));
        }

        [Fact]
        public void ParaBatchReusesAParameterAndKeepsItsText()
        {
            db.ExecuteSql("CREATE TABLE Para (Name nvarchar(50))");
            // The same SqlParameter object goes into both statements; SqlClient lets a parameter
            // belong to one SqlParameterCollection at a time, so the batch passes only if the
            // parameter is released from the first command or copied.
            SqlParameter name = new SqlParameter("@Name", "准备传的值");
            Assert.True(db.ExecuteSql(new List<SqlServerPara>
            {
                new SqlServerPara("INSERT INTO Para VALUES (@Name)", new[] { name }),
                new SqlServerPara("INSERT INTO Para VALUES (@Name)", new[] { name })
            }));
            DataTable table = db.DataTable("SELECT Name FROM Para");
            Assert.Equal(new object[] { "准备传的值", "准备传的值" }, table.Rows.Cast<DataRow>().Select(r => r["Name"]));
        }

        [Fact]
        public void Para2SendsTextAsItsTypeAndSize()
        {
            db.ExecuteSql("CREATE TABLE Para2 (Id int, At datetime, Code varchar(10))");
            // a size of "0" or "abc" leaves Size unset; "2" cuts the value to two characters
            Assert.True(db.ExecuteSql(new List<SqlServerPara2>
            {
                new SqlServerPara2("INSERT INTO Para2 VALUES (@Id, @At, @Code)", new List<SqlParameter2>
                {
                    new SqlParameter2("@Id", "42", SqlDbType.Int, "0"),
                    new SqlParameter2("@At", "2024-01-02 03:04:05", SqlDbType.DateTime, "abc"),
                    new SqlParameter2("@Code", "abcdef", SqlDbType.VarChar, "2")
                })
            }));
            DataRow row = db.DataTable("SELECT Id, At, Code FROM Para2").Rows[0];
            // 42 comes back as int because the column's declared type is not bigint and its values
            // fit in 32 bits, so it is sent as a 4-byte integer; "ab" shows that the size of 2 cut
            // the text before it was stored.
            Assert.Equal(new object[] { 42, new DateTime(2024, 1, 2, 3, 4, 5), "ab" }, row.ItemArray);
            Assert.False(db.ExecuteSql(new List<SqlServerPara2>
            {
                new SqlServerPara2("INSERT INTO Para2 (Id) VALUES (@Id)", new List<SqlParameter2> { new SqlParameter2("@Id", "forty-two", SqlDbType.Int, "0") })
            }));
            Assert.Contains("Int32", site.Log().Last());
        }

        [Fact]
        public void SingleStatementsRunAlone()
        {
            Assert.True(db.ExecuteSql("CREATE TABLE Single (Name nvarchar(50))"));
            // each statement's parameters are then used again by the next call
            SqlParameter[] name = { new SqlParameter("@Name", "a") };
            Assert.True(db.ExecuteSql(new SqlServerPara("INSERT INTO Single VALUES (@Name)", name)));
            Assert.Equal(1, db.Scalar(new SqlServerPara("SELECT COUNT(1) FROM Single WHERE Name = @Name", name)));
            List<SqlParameter2> name2 = new List<SqlParameter2> { new SqlParameter2("@Name", "b", SqlDbType.NVarChar, "50") };
            Assert.True(db.ExecuteSql(new SqlServerPara2("INSERT INTO Single VALUES (@Name)", name2)));
            Assert.Equal(1, db.Scalar(new SqlServerPara2("SELECT COUNT(1) FROM Single WHERE Name = @Name", name2)));
            Assert.Equal(2, db.Scalar("SELECT COUNT(1) FROM Single"));
            Assert.False(db.ExecuteSql("INSERT INTO Missing3 VALUES ('c')"));
            Assert.Contains("no such table: Missing3", site.Log().Last());
        }

        [Fact]
        public void DataTableGivesRowsAndColumnTypes()
        {
            db.ExecuteSql(new[] { "CREATE TABLE Query (Id int, Name nvarchar(50))", "INSERT INTO Query VALUES (1, 'a')", "INSERT INTO Query VALUES (2, 'b')" });
            DataTable all = db.DataTable("SELECT Id, Name FROM Query ORDER BY Id");
            // 1 and 2 fit in 32 bits, so Id is sent as a 4-byte integer that SqlClient maps to
            // int, and text is sent as nvarchar, which maps to string.
            Assert.Equal(new[] { typeof(int), typeof(string) }, all.Columns.Cast<DataColumn>().Select(c => c.DataType));
            Assert.Equal(2, all.Rows.Count);
            // a page query and then its count, with the same parameters
            SqlParameter[] id = { new SqlParameter("@Id", 2) };
            DataTable one = db.DataTable(new SqlServerPara("SELECT Name FROM Query WHERE Id = @Id", id));
            Assert.Equal("b", one.Rows.Cast<DataRow>().Single()["Name"]);
            Assert.Equal(1, db.Scalar(new SqlServerPara("SELECT COUNT(1) FROM Query WHERE Id = @Id", id)));
            List<SqlParameter2> id2 = new List<SqlParameter2> { new SqlParameter2("@Id", "3", SqlDbType.Int, "0") };
            // With no rows there is no value to take a type from, so the server falls back on
            // SQLite's field type, and both columns are still described.
            DataTable none = db.DataTable(new SqlServerPara2("SELECT Id, Name FROM Query WHERE Id = @Id", id2));
            Assert.Equal(2, none.Columns.Count);
            Assert.Empty(none.Rows);
            Assert.True(db.ExecuteSql(new SqlServerPara2("INSERT INTO Query (Id) VALUES (@Id)", id2)));
            // A failed query gives an empty table with no columns rather than throwing, and the
            // connection is expected to be closed again afterwards.
            DataTable failed = db.DataTable("SELECT * FROM Missing4");
            Assert.Empty(failed.Columns);
            Assert.Contains("no such table: Missing4", site.Log().Last());
            Assert.Equal(ConnectionState.Closed, db.myConn.State);
        }

        [Fact]
        public void ScalarGivesAnInt32OrZero()
        {
            db.ExecuteSql(new[] { "CREATE TABLE Counted (Id int, Name nvarchar(50))", "INSERT INTO Counted VALUES (1, NULL)" });
            SqlParameter[] id = { new SqlParameter("@Id", 1) };
            Assert.Equal(1, db.Scalar(new SqlServerPara("SELECT COUNT(1) FROM Counted WHERE Id = @Id", id)));
            Assert.Equal(1, db.DataTable(new SqlServerPara("SELECT Id FROM Counted WHERE Id = @Id", id)).Rows.Count);
            List<SqlParameter2> id2 = new List<SqlParameter2> { new SqlParameter2("@Id", "1", SqlDbType.Int, "0") };
            Assert.Equal(1, db.Scalar(new SqlServerPara2("SELECT COUNT(1) FROM Counted WHERE Id = @Id", id2)));
            Assert.Equal(1, db.DataTable(new SqlServerPara2("SELECT Id FROM Counted WHERE Id = @Id", id2)).Rows.Count);
            // The log length is taken here so the next two calls, an empty result and a NULL, can
            // be shown to give 0 without logging anything.
            int logged = site.Log().Length;
            Assert.Equal(0, db.Scalar("SELECT Id FROM Counted WHERE Id = 2"));
            Assert.Equal(0, db.Scalar("SELECT Name FROM Counted"));
            Assert.Equal(logged, site.Log().Length);
            // SQLite gives 1.5 as a double, sent as an 8-byte float, so SqlClient returns a
            // double; Scalar then gives 0 and writes one log line, unlike the empty and NULL cases
            // above.
            Assert.Equal(0, db.Scalar("SELECT 1.5"));
            Assert.Equal(logged + 1, site.Log().Length);
        }
    }
}
