/*
 * Tests of QueryBuilder and DatabaseConnectionSettings. One test runs the generated SQL on a live
 * MySQL-type server. It creates a table, inserts, selects, updates and deletes, then drops it. The
 * current culture is set to one with a decimal comma to check that values are written in a
 * culture-independent way. Two offline tests compare the literal INSERT text for MS SQL, Access
 * and MySQL, and the connection string for each DatabaseType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using Cylerio.CommonLibrary.Database;
using MySql.Data.MySqlClient;
using Xunit;

namespace Cylerio.ASE.CommunicationLibrary.Tests.Database
{
    public class QueryBuilderTests
    {
        /// <summary>
        /// ExecuteScalar returns the first column of the first row, or null when there are no rows.
        /// </summary>
        private static object Scalar(MySqlConnection connection, string query)
        {
            using (var command = new MySqlCommand(query, connection)) return command.ExecuteScalar();
        }

        /// <summary>
        /// Returns the number of rows affected, which the update and delete assertions compare with
        /// 1.
        /// </summary>
        private static int Execute(MySqlConnection connection, string query)
        {
            using (var command = new MySqlCommand(query, connection)) return command.ExecuteNonQuery();
        }

        /// <summary>J23: the SQL QueryBuilder builds runs on MariaDB through DatabaseConnectionSettings.</summary>
        [Fact]
        public void BuildsSqlThatRunsOnMariaDb()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 52.25 and 12.5 would format as 52,25 and 12,5, which breaks the SQL if
            // the builder formats values with the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"); // a comma for the decimal point
            var settings = new DatabaseConnectionSettings
            {
                DatabaseType = DatabaseType.MySQL,
                ServerName = "127.0.0.1",
                DatabaseName = "ase_test",
                UserName = "ase",
                Password = "ase"
            };
            var q = new QueryBuilder(settings.DatabaseType);
            using (var connection = new MySqlConnection(settings.ConnectionString))
            {
                connection.Open();
                // The table is dropped first so that one left over from an earlier run does not
                // make the create fail.
                Execute(connection, q.CreateDropTableQuery("j23"));
                Execute(connection, q.CreateTableQuery("j23", new[]
                {
                    q.CreateColumn(DbType.Int32, "Id", false, true, true),
                    q.CreateColumn(DbType.String, "Name", true, 100),
                    q.CreateColumn(DbType.DateTime, "Created", true),
                    q.CreateColumn(DbType.Double, "Latitude", true),
                    q.CreateColumn(DbType.Boolean, "Active", true),
                    q.CreateColumn(new DataColumn("Amount", typeof(decimal))),
                    q.CreateColumn(DbType.String, "Note", true)
                }, new[] { q.CreateNotNullConstraintQuery("NameSet", new[] { "Name" }) }));

                var columns = new[] { "Name", "Created", "Latitude", "Active" };
                // The name holds an apostrophe and a backslash, both of which must be escaped. It
                // is read back unchanged below.
                Execute(connection, q.CreateInsertQuery("j23", new[] { "Name", "Created", "Latitude", "Active", "Amount", "Note" },
                                                        new object[] { "O'Brien \\ Co", new DateTime(2026, 1, 5, 3, 4, 5), 52.25, true, 12.5m, "a note" }));
                // The identity query returns the id just generated. The second insert must get
                // that value plus 1.
                long firstId = Convert.ToInt64(Scalar(connection, q.CreateSelectIdentityQuery()));
                Execute(connection, q.CreateInsertQuery("j23", columns, new object[] { "second", new DateTime(2026, 2, 1), 4.5, false }));
                long secondId = Convert.ToInt64(Scalar(connection, q.CreateSelectIdentityQuery()));
                Assert.Equal(firstId + 1, secondId);

                string condition = q.CreateEqualsCondition("Id", firstId);
                // A null column list selects all columns. Reader indexes 1 to 6 follow the table's
                // column order after Id.
                using (var command = new MySqlCommand(q.CreateSelectQuery(null, "j23", condition), connection))
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("O'Brien \\ Co", reader.GetString(1));
                    Assert.Equal(new DateTime(2026, 1, 5, 3, 4, 5), reader.GetDateTime(2));
                    Assert.Equal(52.25, reader.GetDouble(3));
                    Assert.True(reader.GetBoolean(4));
                    Assert.Equal(12.5m, reader.GetDecimal(5));
                    Assert.Equal("a note", reader.GetString(6));
                }

                // Both ids are in the IN list, but only the second row has Active false, so the
                // select returns "second".
                string combined = q.CombineConditions(new List<string>
                {
                    q.CreateConditionWithIn("Id", new object[] { firstId, secondId }, false, false),
                    q.CreateEqualsCondition("Active", false, false, false)
                }, true);
                string orderBy = q.OrderBy(new List<KeyValuePair<string, bool>> { new KeyValuePair<string, bool>("Id", false) });
                // The combined condition gets "WHERE " added here. The single equality conditions
                // used elsewhere in this test are passed as they are.
                Assert.Equal("second", Scalar(connection, q.CreateSelectQuery(new[] { "Name" }, "j23", "WHERE " + combined, orderBy)));

                Assert.Equal(1, Execute(connection, q.CreateUpdateQuery("j23", new[] { "Name" }, new object[] { "renamed" }, q.CreateEqualsCondition("Id", secondId))));
                Assert.Equal("renamed", Scalar(connection, q.CreateSelectQuery(new[] { "Name" }, "j23", q.CreateEqualsCondition("Id", secondId))));

                Assert.Equal(1, Execute(connection, q.CreateDeleteQuery("j23", q.CreateEqualsCondition("Id", firstId))));
                // With the first row deleted, COUNT(*) over the table is 1.
                Assert.Equal(1L, Convert.ToInt64(Scalar(connection, q.CreateSelectQuery(new[] { "COUNT(*)" }, "j23"))));
                Execute(connection, q.CreateDropTableQuery("j23"));
                // SHOW TABLES returns no row once the table is gone, so Scalar gives null.
                Assert.Null(Scalar(connection, "SHOW TABLES LIKE 'j23'"));
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MsSqlAndAccessFormTheirOwnValues()
        {
            var date = new DateTime(2026, 1, 5, 3, 4, 5);
            var values = new object[] { "O'Brien", date, true };
            var columns = new[] { "Name", "Created", "Active" };

            // MS SQL doubles the apostrophe, writes the date in quotes without zero padding, and
            // writes true as 1. Access puts the date between # signs and writes True. MySQL
            // escapes with a backslash and, with the flag true, produces INSERT IGNORE.
            Assert.Equal("INSERT INTO t (Name, Created, Active) VALUES ('O''Brien', '2026-1-5 3:4:5', 1);",
                         new QueryBuilder(DatabaseType.MSSQL).CreateInsertQuery("t", columns, values, true));
            Assert.Equal("INSERT INTO t (Name, Created, Active) VALUES ('O''Brien', #2026-1-5 3:4:5#, True);",
                         new QueryBuilder(DatabaseType.Access).CreateInsertQuery("t", columns, values, true));
            Assert.Equal("INSERT IGNORE INTO t (Name) VALUES ('O\\'Brien');",
                         new QueryBuilder(DatabaseType.MySQL).CreateInsertQuery("t", new[] { "Name" }, new object[] { "O'Brien" }, true));
        }

        [Fact]
        public void EachDatabaseTypeHasItsConnectionString()
        {
            // One settings object is reused and only DatabaseType changes in the loop. The two
            // Access forms use DatabaseName as Data Source and leave ServerName out.
            var settings = new DatabaseConnectionSettings { ServerName = "db", DatabaseName = "ase", UserName = "u", Password = "p" };
            var expected = new Dictionary<DatabaseType, string>
            {
                { DatabaseType.Access, "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=ase;User Id=u;Password=p;" },
                { DatabaseType.Access2007, "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=ase;User Id=u;Password=p;" },
                { DatabaseType.MSSQL, "Data Source=db;Initial Catalog=ase;User Id=u;Password=p;" },
                { DatabaseType.MySQL, "Server=db;Database=ase;Uid=u;Pwd=p;" }
            };
            foreach (var pair in expected)
            {
                settings.DatabaseType = pair.Key;
                Assert.Equal(pair.Value, settings.ConnectionString);
            }
        }
    }
}
