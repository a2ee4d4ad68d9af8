// SQL Server stand-in (stubs/SqlServer): same-named System.Data.SqlClient classes with only the members
// Trilobita calls. They are compiled into the engine and the builder where the build is not on Windows,
// and hand on to MariaDB through MySqlConnector; TSql.cs translates the T-SQL the project sends.
using System.Collections.Generic;
using MySqlConnector;

namespace System.Data.SqlClient
{
    internal sealed class SqlConnection : IDisposable
    {
        internal readonly MySqlConnection Inner = new MySqlConnection();
        private string _ConnectionString = string.Empty;

        public SqlConnection() { }

        public SqlConnection(string AConnectionString)
        {
            ConnectionString = AConnectionString;
        }

        /// <summary>SQL Server's keywords (Initial Catalog, Data Source, User ID, Password) are MySqlConnector's too.</summary>
        public string ConnectionString
        {
            get { return _ConnectionString; }
            set { Inner.ConnectionString = value; _ConnectionString = value; }
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        /// <summary>Opens the session in the modes that make MariaDB read and refuse T-SQL's way.</summary>
        public void Open()
        {
            Inner.Open();
            // SqlClient's Open only opens the connection; this stub also sets the MariaDB session
            // mode each time it opens.
            using (MySqlCommand Comm = new MySqlCommand("SET SESSION sql_mode='ANSI_QUOTES,STRICT_ALL_TABLES,NO_ENGINE_SUBSTITUTION'", Inner))
                Comm.ExecuteNonQuery();
        }

        public SqlTransaction BeginTransaction()
        {
            return new SqlTransaction(Inner.BeginTransaction());
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    internal sealed class SqlTransaction
    {
        internal readonly MySqlTransaction Inner;

        internal SqlTransaction(MySqlTransaction ATransaction)
        {
            Inner = ATransaction;
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            Inner.Rollback();
        }
    }

    internal sealed class SqlParameter
    {
        public SqlParameter(string AName, SqlDbType AType)
        {
            // The type argument is dropped, unlike SqlClient's SqlParameter, which sets SqlDbType
            // from it; here only name and value reach MySqlConnector.
            ParameterName = AName;
        }

        public string ParameterName;
        public object Value;
    }

    internal sealed class SqlParameterCollection : List<SqlParameter>
    {
        public new SqlParameter Add(SqlParameter AParameter)
        {
            base.Add(AParameter);
            return AParameter;
        }

        public SqlParameter AddWithValue(string AName, object AValue)
        {
            SqlParameter Parameter = new SqlParameter(AName, SqlDbType.Variant);
            Parameter.Value = AValue;
            return Add(Parameter);
        }
    }

    internal sealed class SqlCommand : IDisposable
    {
        private readonly SqlConnection Connection;
        private readonly SqlTransaction Transaction;
        private readonly SqlParameterCollection _Parameters = new SqlParameterCollection();

        public SqlCommand(string ASql, SqlConnection AConnection) : this(ASql, AConnection, null) { }

        public SqlCommand(string ASql, SqlConnection AConnection, SqlTransaction ATransaction)
        {
            CommandText = ASql;
            Connection = AConnection;
            Transaction = ATransaction;
        }

        public string CommandText { get; set; }

        public SqlParameterCollection Parameters
        {
            get { return _Parameters; }
        }

        /// <summary>The MariaDB command that does what this T-SQL command asks.</summary>
        internal MySqlCommand ToMySql()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (SqlParameter Parameter in _Parameters)
                Values[Parameter.ParameterName] = Parameter.Value ?? DBNull.Value;
            MySqlTransaction Tran = Transaction == null ? null : Transaction.Inner;
            MySqlCommand Comm = new MySqlCommand(TSql.Translate(CommandText, Values, delegate (string AQuery, string ATable, string AName)
            {
                using (MySqlCommand Lookup = new MySqlCommand(AQuery, Connection.Inner, Tran))
                {
                    Lookup.Parameters.AddWithValue("@Table", ATable);
                    Lookup.Parameters.AddWithValue("@Name", AName);
                    return Lookup.ExecuteScalar();
                }
            }), Connection.Inner, Tran);
            foreach (KeyValuePair<string, object> Value in Values)
                Comm.Parameters.AddWithValue(Value.Key, Value.Value);
            return Comm;
        }

        public int ExecuteNonQuery()
        {
            using (MySqlCommand Comm = ToMySql())
                return Comm.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (MySqlCommand Comm = ToMySql())
                return Comm.ExecuteScalar();
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(ToMySql().ExecuteReader());
        }

        /// <summary>
        /// An empty body, unlike SqlClient's SqlCommand, whose Dispose releases the command.
        /// </summary>
        public void Dispose() { }
    }

    internal sealed class SqlDataReader : IDisposable
    {
        private readonly MySqlDataReader Inner;

        internal SqlDataReader(MySqlDataReader AReader)
        {
            Inner = AReader;
        }

        public bool Read()
        {
            return Inner.Read();
        }

        public int FieldCount
        {
            get { return Inner.FieldCount; }
        }

        public object this[int AIndex]
        {
            get { return Inner[AIndex]; }
        }

        public object this[string AName]
        {
            get { return Inner[AName]; }
        }

        public string GetName(int AIndex)
        {
            return Inner.GetName(AIndex);
        }

        public string GetString(int AIndex)
        {
            return Inner.GetString(AIndex);
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    internal sealed class SqlDataAdapter : IDisposable
    {
        private readonly MySqlDataAdapter Inner;

        public SqlDataAdapter(SqlCommand ACommand)
        {
            Inner = new MySqlDataAdapter(ACommand.ToMySql());
        }

        public int Fill(DataSet ADataSet, string ATableName)
        {
            return Inner.Fill(ADataSet, ATableName);
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
