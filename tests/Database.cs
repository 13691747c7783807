/*
 * Supplies the tests' PostgreSQL connection string, taken from NODE_TEST_DB or else a local
 * default. The static constructor applies schema.sql once, before the class is first used. Execute
 * opens a fresh connection for each call and returns the first column of the first row, or null
 * when there is none.
 */
using System;
using System.IO;
using Npgsql;

namespace DataFlow.PlugIn.Common.Tests
{
    /// <summary>
    /// The PostgreSQL database of the tests (NODE_TEST_DB), with Data/schema.sql applied.
    /// </summary>
    public static class Database
    {
        public static readonly string Connection = Environment.GetEnvironmentVariable("NODE_TEST_DB") ?? "Host=127.0.0.1;Port=5432;Database=node;Username=node;Password=node";

        public static string Source
        {
            // The "mssql:" prefix is prepended to the same connection string for the steps that
            // take Source.
            get { return "mssql:" + Connection; }
        }

        static Database()
        {
            Execute(File.ReadAllText(Steps.TestFile("schema.sql")));
        }

        public static object Execute(string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(Connection))
            {
                connection.Open();
                return new NpgsqlCommand(sql, connection).ExecuteScalar();
            }
        }
    }
}
