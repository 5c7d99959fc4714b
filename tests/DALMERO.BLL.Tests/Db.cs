using System;
using System.Configuration;
using System.Data;
using System.IO;
using MySqlConnector;
using WS.Utility;
using Xunit;

namespace DALMERO.BLL.Tests
{
    /// <summary>
    /// Makes a fresh test database from db/schema.sql once for all tests.
    /// </summary>
    public class Db
    {
        /// <summary>
        /// Read from the "MySql" connection string in the test's application config.
        /// </summary>
        public static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["MySql"].ConnectionString;

        /// <summary>
        /// As a collection fixture, this runs once before the first test of the "db" collection and
        /// replaces any earlier test database.
        /// </summary>
        public Db()
        {
            // AllowUserVariables lets the schema script use @ variables without MySqlConnector
            // treating them as unbound parameters.
            var builder = new MySqlConnectionStringBuilder(ConnectionString) { AllowUserVariables = true };
            string name = builder.Database;
            // The database may not exist yet, so the connection is opened without one.
            builder.Database = "";
            using (var conn = new MySqlConnection(builder.ConnectionString))
            {
                conn.Open();
                // USE sends the script's statements into the new database. schema.sql has to be in
                // the build output folder.
                new MySqlCommand("DROP DATABASE IF EXISTS " + name + "; CREATE DATABASE " + name + " CHARACTER SET utf8mb4; USE " + name + ";\n"
                    + File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")), conn).ExecuteNonQuery();
            }
        }

        /// <summary>Runs SQL with @p0, @p1, ... bound to the values.</summary>
        public static void Exec(string sql, params object[] values)
        {
            Query(sql, values);
        }

        /// <summary>
        /// Each call opens its own connection; Fill opens and closes it, and also runs statements
        /// that return no rows.
        /// </summary>
        public static DataTable Query(string sql, params object[] values)
        {
            using (var conn = new MySqlConnection(ConnectionString))
            using (var cmd = new MySqlCommand(sql, conn))
            {
                // Positional binding: values[0] is @p0, so one value may appear several times in
                // the SQL under the same name.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                var dt = new DataTable();
                new MySqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        /// <summary>A user of a new school of its own, so that tests don't see each other's rows.</summary>
        public static WSUserInfo NewUser()
        {
            return new WSUserInfo { SchoolID = Guid.NewGuid().ToString(), PersonID = Guid.NewGuid().ToString() };
        }
    }

    [CollectionDefinition("db")]
    public class DbCollection : ICollectionFixture<Db> { }
}
