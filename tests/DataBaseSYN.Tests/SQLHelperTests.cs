/*
 * Tests that SQLHelper runs statements, binds parameters and returns DataTables against a SQL
 * Server process started for each test. The constructor clears pooled connections, then starts the
 * server, and Workspace kills it on Dispose. Results are checked value by value, including their
 * CLR types.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace DataBaseSYN.Tests
{
    /// <summary>
    /// SQLHelper against the SQL Server stand-in, signed in with the ticket that stubs/kdc.sh gets.
    /// </summary>
    public class SQLHelperTests : Workspace
    {
        public SQLHelperTests()
        {
            // Pooled connections went to the stand-in of an earlier test, which has ended.
            SqlConnection.ClearAllPools();
            // Start blocks until the program prints its first line, so the first connection isn't
            // tried before the server has begun writing output.
            Start("SqlServer.exe");
        }

        [Fact]
        public void RowsInsertedWithParametersAreReadBack()
        {
            SQLHelper sql = new SQLHelper();
            sql.ExecuteNoQuery("CREATE TABLE backups (id INT, name NVARCHAR(50), size FLOAT, total BIGINT)");
            // The return value is the row count: a two-row VALUES list gives 2, and @id + 1 makes
            // the second id 2.
            Assert.Equal(2, sql.ExecuteNoQuery("INSERT INTO backups VALUES (@id, @name, @size, @total), (@id + 1, @name2, NULL, @none)", 10,
                new SqlParameter("@id", 1), new SqlParameter("@name", "财务库"), new SqlParameter("@size", 1.5),
                new SqlParameter("@total", 5000000000L), new SqlParameter("@name2", "销售库"), new SqlParameter("@none", DBNull.Value)));

            DataTable all = sql.ExecuteDataTable("SELECT id, name, size, total FROM backups ORDER BY id");
            Assert.Equal(2, all.Rows.Count);
            // The column types round-trip: INT gives int, NVARCHAR gives string, FLOAT gives
            // double, and BIGINT gives long, which is needed because 5000000000 is beyond int
            // range.
            Assert.Equal(new object[] { 1, "财务库", 1.5, 5000000000L }, all.Rows[0].ItemArray);
            // SQL NULLs, both the literal and the DBNull parameter, come back as DBNull.Value, not
            // null.
            Assert.Equal(new object[] { 2, "销售库", DBNull.Value, DBNull.Value }, all.Rows[1].ItemArray);

            DataTable one = sql.ExecuteDataTable("SELECT name FROM backups WHERE id = @id", new SqlParameter("@id", 2));
            Assert.Equal("销售库", Assert.Single(one.Rows.Cast<DataRow>())["name"]);
        }

        [Fact]
        public void NamedInstanceIsReachedThroughTheBrowser()
        {
            DataTable table = new SQLHelper("SQLEXPRESS").ExecuteDataTable("SELECT 40 + 2 AS answer");
            // Equal compares boxed values, so this passes only if the sum comes back as a long.
            Assert.Equal(42L, table.Rows[0]["answer"]);
        }

        [Fact]
        public void RefusedStatementSurfacesAsSqlException()
        {
            // SQLHelper lets server errors propagate as SqlException instead of catching them.
            SqlException error = Assert.Throws<SqlException>(() => new SQLHelper().ExecuteNoQuery("SELEC 1"));
            Assert.Contains("syntax error", error.Message);
        }
    }
}
