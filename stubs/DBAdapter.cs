// Stand-in for the node's database adapter (Node.Lib.Data.DBAdapter and Parameter). Every provider name
// (System.Data.SqlClient, System.Data.OracleClient, System.Data.OleDb) is served by PostgreSQL through
// Npgsql: the connection string is an Npgsql one, and a stored procedure is a PostgreSQL function.
using System;
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Node.Lib.Data
{
    public class Parameter
    {
        public enum DataBaseType
        {
            CLOB,
            BLOB
        }

        public Parameter()
        {
            Direction = ParameterDirection.Input;
        }

        public Parameter(string name, object value) : this()
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
        public int Size { get; set; }
        public bool isBinary { get; set; }
        public DataBaseType Type { get; set; }
        public ParameterDirection Direction { get; set; }
    }

    public class DBAdapter
    {
        private NpgsqlConnection connection;
        private NpgsqlTransaction transaction;

        public DBAdapter(string providerName, string connectionString)
        {
            connection = new NpgsqlConnection(connectionString);
            CommandTimeout = 30;
        }

        /// <summary>
        /// When set, the connection stays open after each call until Close().
        /// </summary>
        public bool KeepConnection { get; set; }

        public int CommandTimeout { get; set; }

        /// <summary>
        /// Calls the function with each input parameter as the argument of that name. Output
        /// parameters are declared as outputs and come back as columns of the result.
        /// </summary>
        public DataSet CallProcedureDataSet(string name, ArrayList parameters)
        {
            NpgsqlCommand command = CreateCommand(name);
            command.CommandType = CommandType.StoredProcedure;
            foreach (Parameter parameter in parameters)
            {
                NpgsqlParameter np = AddValue(command, parameter.ParameterName, parameter.Value);
                np.Direction = parameter.Direction;
                np.Size = parameter.Size;
                if (parameter.isBinary)
                    np.NpgsqlDbType = parameter.Type == Parameter.DataBaseType.BLOB ? NpgsqlDbType.Bytea : NpgsqlDbType.Text;
            }
            return Fill(command);
        }

        /// <summary>
        /// Runs a query whose @names are bound from the values, keyed by those names.
        /// </summary>
        public DataSet GetDataSet(string sql, IDictionary values)
        {
            return Fill(CreateCommand(sql, values));
        }

        public int ExecuteNonQuery(string sql, IDictionary values)
        {
            try
            {
                return CreateCommand(sql, values).ExecuteNonQuery();
            }
            finally
            {
                Release();
            }
        }

        /// <summary>
        /// The calls up to Commit or Rollback share one transaction and keep the connection open.
        /// </summary>
        public void BeginTransaction()
        {
            Open();
            transaction = connection.BeginTransaction();
        }

        public void Commit()
        {
            transaction.Commit();
            transaction = null;
            Release();
        }

        public void Rollback()
        {
            transaction.Rollback();
            transaction = null;
            Release();
        }

        public void Close()
        {
            connection.Close();
        }

        private NpgsqlCommand CreateCommand(string sql)
        {
            Open();
            return new NpgsqlCommand(sql, connection, transaction) { CommandTimeout = CommandTimeout };
        }

        private NpgsqlCommand CreateCommand(string sql, IDictionary values)
        {
            NpgsqlCommand command = CreateCommand(sql);
            foreach (Match match in Regex.Matches(sql, @"@(\w+)"))
            {
                string name = match.Groups[1].Value;
                if (!command.Parameters.Contains(name))
                {
                    if (!values.Contains(name))
                        throw new Exception("There is no value for @" + name + " in '" + sql + "'!");
                    AddValue(command, name, values[name]);
                }
            }
            return command;
        }

        /// <summary>
        /// Text goes to the server untyped, so that it converts it to the type the SQL needs.
        /// </summary>
        private static NpgsqlParameter AddValue(NpgsqlCommand command, string name, object value)
        {
            NpgsqlParameter np = command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            if (value is string)
                np.NpgsqlDbType = NpgsqlDbType.Unknown;
            return np;
        }

        private DataSet Fill(NpgsqlCommand command)
        {
            try
            {
                DataSet ds = new DataSet();
                new NpgsqlDataAdapter(command).Fill(ds);
                return ds;
            }
            finally
            {
                Release();
            }
        }

        private void Open()
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();
        }

        private void Release()
        {
            if (!KeepConnection && transaction == null)
                connection.Close();
        }
    }
}
