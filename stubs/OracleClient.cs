// Stand-in for System.Data.OracleClient: Oracle Database and its native client can't be had here.
// It translates each call and hands it on to PostgreSQL through Npgsql, and does no more:
// "Data Source=X" opens database X on the server that ORACLE_STANDIN_PG names (default
// 127.0.0.1:55432, user postgres); the Oracle user and password are not checked.
// "PKG.PROC" stored procedures are PL/pgSQL functions PROC in schema PKG (db/).
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.OracleClient
{
    public enum OracleType { Number, VarChar, Cursor, Clob, Int32 }

    public struct OracleString
    {
        public static readonly OracleString Null = new OracleString();
    }

    public struct OracleNumber
    {
        public static readonly OracleNumber Null = new OracleNumber();
    }

    public class OracleConnection
    {
        internal NpgsqlConnection pgCon;

        public OracleConnection() { }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return pgCon == null ? ConnectionState.Closed : pgCon.State; }
        }

        public void Open()
        {
            string strServer = Environment.GetEnvironmentVariable("ORACLE_STANDIN_PG");
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(string.IsNullOrEmpty(strServer) ? "Host=127.0.0.1;Port=55432;Username=postgres" : strServer);
            builder.Database = Regex.Match(ConnectionString ?? "", @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            NpgsqlConnection con = new NpgsqlConnection(builder.ToString());
            con.Open();
            pgCon = con;
        }

        public void Close()
        {
            if (pgCon != null)
            {
                pgCon.Close();
                pgCon = null;
            }
        }
    }

    public class OracleParameter
    {
        public OracleParameter()
        {
            Direction = ParameterDirection.Input;
            OracleType = OracleType.VarChar;
        }

        public OracleParameter(string name, object value) : this()
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }
        public OracleType OracleType { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; }
        public int Size { get; set; }

        // Sent as text of unknown type, so that PostgreSQL converts it to the declared type.
        internal NpgsqlParameter ToPg(string name)
        {
            object value = Value;
            if (value == null || value is DBNull || value is OracleString || value is OracleNumber)
                value = DBNull.Value;
            else
                value = Convert.ToString(value, CultureInfo.InvariantCulture);
            return new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = value };
        }
    }

    public class OracleParameterCollection : List<OracleParameter>
    {
        public OracleParameter this[string name]
        {
            // A name that is not present gives null here, whereas System.Data.OracleClient throws
            // IndexOutOfRangeException.
            get { return Find(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public OracleParameter Add(string name, OracleType type)
        {
            OracleParameter parameter = new OracleParameter { ParameterName = name, OracleType = type };
            Add(parameter);
            return parameter;
        }

        public OracleParameter Add(string name, OracleType type, int size)
        {
            OracleParameter parameter = Add(name, type);
            parameter.Size = size;
            return parameter;
        }
    }

    public class OracleCommand
    {
        public OracleCommand()
        {
            CommandType = CommandType.Text;
            Parameters = new OracleParameterCollection();
        }

        public OracleConnection Connection { get; set; }
        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }
        public OracleParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return Run(null);
        }

        /// <summary>
        /// This ignores CommandType and sends CommandText as SQL text, so a stored procedure is not
        /// called as it would be by the real ExecuteReader.
        /// </summary>
        public OracleDataReader ExecuteReader()
        {
            return new OracleDataReader(BuildText().ExecuteReader());
        }

        // Oracle syntax that the given SQL uses: SEQ.nextval, and the loader's anonymous block
        // "begin <statements>; commit; ... end;", run here as plain statements.
        private NpgsqlCommand BuildText()
        {
            string sql = Regex.Replace(CommandText, @"\b(\w+)\.nextval\b", "nextval('$1')", RegexOptions.IgnoreCase);
            Match block = Regex.Match(sql, @"^\s*begin\s(.*)\bend;\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (block.Success)
                sql = Regex.Replace(block.Groups[1].Value, @"^\s*commit;\s*$", "", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            NpgsqlCommand command = new NpgsqlCommand(sql, Connection.pgCon);
            foreach (OracleParameter parameter in Parameters)
                command.Parameters.Add(parameter.ToPg(parameter.ParameterName));
            return command;
        }

        internal int Run(DataTable result)
        {
            if (CommandType == CommandType.StoredProcedure)
                return RunProcedure(result);
            using (NpgsqlCommand command = BuildText())
            {
                if (result == null)
                    return command.ExecuteNonQuery();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                    Load(result, reader);
                return result.Rows.Count;
            }
        }

        // "PKG.PROC" calls function PROC in schema PKG with the inputs by name; the outputs come back
        // by name, and a refcursor output's rows go to the result table.
        private int RunProcedure(DataTable result)
        {
            NpgsqlCommand command = new NpgsqlCommand { Connection = Connection.pgCon };
            List<string> args = new List<string>();
            foreach (OracleParameter parameter in Parameters)
            {
                if (parameter.Direction != ParameterDirection.Input && parameter.Direction != ParameterDirection.InputOutput)
                    continue;
                string name = "p" + args.Count;
                args.Add(parameter.ParameterName + " => @" + name);
                command.Parameters.Add(parameter.ToPg(name));
            }
            command.CommandText = "SELECT * FROM " + CommandText + "(" + string.Join(", ", args) + ")";
            using (NpgsqlTransaction transaction = Connection.pgCon.BeginTransaction())
            {
                Dictionary<string, object> outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        for (int i = 0; i < reader.FieldCount; i++)
                            outputs[reader.GetName(i)] = reader.GetValue(i);
                }
                foreach (OracleParameter parameter in Parameters)
                {
                    if (parameter.Direction == ParameterDirection.Input)
                        continue;
                    object value;
                    parameter.Value = outputs.TryGetValue(parameter.ParameterName, out value) ? value : DBNull.Value;
                    if (parameter.OracleType == OracleType.Cursor && result != null && !(value is DBNull))
                    {
                        using (NpgsqlCommand fetch = new NpgsqlCommand("FETCH ALL FROM \"" + value + "\"", Connection.pgCon))
                        using (NpgsqlDataReader reader = fetch.ExecuteReader())
                            Load(result, reader);
                    }
                }
                transaction.Commit();
            }
            return -1;
        }

        private static void Load(DataTable table, NpgsqlDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++)
                if (!table.Columns.Contains(reader.GetName(i)))
                    table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
            while (reader.Read())
            {
                DataRow row = table.NewRow();
                for (int i = 0; i < reader.FieldCount; i++)
                    row[reader.GetName(i)] = reader.GetValue(i);
                table.Rows.Add(row);
            }
        }
    }

    public class OracleDataReader : IDisposable
    {
        private readonly NpgsqlDataReader reader;

        internal OracleDataReader(NpgsqlDataReader pgReader)
        {
            reader = pgReader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public object GetValue(int i)
        {
            return reader.GetValue(i);
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }

    public class OracleDataAdapter
    {
        private readonly OracleCommand selectCommand;

        public OracleDataAdapter() { }

        public OracleDataAdapter(OracleCommand command)
        {
            selectCommand = command;
        }

        // Like ADO.NET's adapter, it opens a closed connection for the fill and closes it after.
        public int Fill(DataTable dataTable)
        {
            bool opened = selectCommand.Connection.State != ConnectionState.Open;
            if (opened)
                selectCommand.Connection.Open();
            try
            {
                selectCommand.Run(dataTable);
                return dataTable.Rows.Count;
            }
            finally
            {
                if (opened)
                    selectCommand.Connection.Close();
            }
        }

        public int Fill(DataSet dataSet)
        {
            DataTable table = new DataTable("Table");
            dataSet.Tables.Add(table);
            return Fill(table);
        }
    }
}
