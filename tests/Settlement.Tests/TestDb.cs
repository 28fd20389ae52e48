/*
 * TestDb finds the repository root by walking up from the test binaries' folder until
 * Settlement.slnx is found. It opens a new Npgsql connection to the backoffice database for each
 * call and runs one statement or scalar query with positional parameters. The assembly attribute
 * turns off parallel test runs, since all tests share this database, the /tmp output files and the
 * page host.
 */
using System;
using System.IO;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Settlement.Tests
{
    // The database that scripts/db.sh loads, reached as the Oracle stand-in reaches it.
    public static class TestDb
    {
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Settlement.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        private static NpgsqlConnection Open()
        {
            string server = Environment.GetEnvironmentVariable("ORACLE_STANDIN_PG");
            // A non-empty ORACLE_STANDIN_PG replaces the default connection string, and Database
            // is set to backoffice in either case.
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(string.IsNullOrEmpty(server) ? "Host=127.0.0.1;Port=55432;Username=postgres" : server);
            builder.Database = "backoffice";
            NpgsqlConnection con = new NpgsqlConnection(builder.ToString());
            con.Open();
            return con;
        }

        public static int Exec(string sql, params object[] values)
        {
            using (NpgsqlConnection con = Open())
            using (NpgsqlCommand command = Command(con, sql, values))
                return command.ExecuteNonQuery();
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (NpgsqlConnection con = Open())
            using (NpgsqlCommand command = Command(con, sql, values))
                return command.ExecuteScalar();
        }

        private static NpgsqlCommand Command(NpgsqlConnection con, string sql, object[] values)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, con);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i]);
            return command;
        }
    }
}
