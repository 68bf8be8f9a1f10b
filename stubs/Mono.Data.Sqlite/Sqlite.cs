// Stand-in for Mono.Data.Sqlite: thin wrappers over Microsoft.Data.Sqlite; not Mono's code.
using System;
using System.Data;
using System.Data.Common;

namespace Mono.Data.Sqlite
{
    /// <summary>
    /// Unlike Mono's SqliteConnection, this class is not a DbConnection and not IDisposable, so it
    /// cannot go in a using statement or be passed where a DbConnection is expected.
    /// </summary>
    public class SqliteConnection
    {
        private readonly Microsoft.Data.Sqlite.SqliteConnection inner;

        /// <summary>Takes Mono-style strings ("Data Source=x;Version=3;", "URI=file:x"); keywords Microsoft.Data.Sqlite lacks are dropped.</summary>
        public SqliteConnection(string connectionString)
        {
            inner = new Microsoft.Data.Sqlite.SqliteConnection(ToMicrosoft(connectionString));
        }

        public ConnectionState State
        {
            get { return inner.State; }
        }

        public void Open()
        {
            inner.Open();
        }

        public void Close()
        {
            inner.Close();
        }

        public SqliteCommand CreateCommand()
        {
            return new SqliteCommand(inner.CreateCommand());
        }

        private static string ToMicrosoft(string connectionString)
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder();
            given.ConnectionString = connectionString;
            Microsoft.Data.Sqlite.SqliteConnectionStringBuilder result = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder();
            foreach (string key in given.Keys)
            {
                string value = Convert.ToString(given[key]);
                if (string.Equals(key, "uri", StringComparison.OrdinalIgnoreCase))
                {
                    result.DataSource = value.StartsWith("file://") ? value.Substring(7) : value.StartsWith("file:") ? value.Substring(5) : value;
                }
                else if (result.ContainsKey(key))
                {
                    result[key] = value;
                }
            }
            return result.ToString();
        }
    }

    public class SqliteCommand : IDisposable
    {
        private readonly Microsoft.Data.Sqlite.SqliteCommand inner;

        internal SqliteCommand(Microsoft.Data.Sqlite.SqliteCommand inner)
        {
            this.inner = inner;
            Parameters = new SqliteParameterCollection(inner);
        }

        public string CommandText
        {
            get { return inner.CommandText; }
            set { inner.CommandText = value; }
        }

        public SqliteParameterCollection Parameters { get; private set; }

        public SqliteDataReader ExecuteReader()
        {
            return new SqliteDataReader(inner.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return inner.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return inner.ExecuteScalar();
        }

        public void Dispose()
        {
            inner.Dispose();
        }
    }

    public class SqliteParameterCollection
    {
        private readonly Microsoft.Data.Sqlite.SqliteCommand command;

        internal SqliteParameterCollection(Microsoft.Data.Sqlite.SqliteCommand command)
        {
            this.command = command;
        }

        /// <summary>Adds a parameter of that name and type; set its Value next.</summary>
        public DbParameter Add(string parameterName, DbType dbType)
        {
            Microsoft.Data.Sqlite.SqliteParameter parameter = new Microsoft.Data.Sqlite.SqliteParameter();
            parameter.ParameterName = parameterName;
            parameter.DbType = dbType;
            command.Parameters.Add(parameter);
            return parameter;
        }
    }

    /// <summary>
    /// This reader offers only HasRows, Read and GetInt32 and cannot be closed or disposed, unlike
    /// Mono's SqliteDataReader, which is a full DbDataReader.
    /// </summary>
    public class SqliteDataReader
    {
        private readonly Microsoft.Data.Sqlite.SqliteDataReader inner;

        internal SqliteDataReader(Microsoft.Data.Sqlite.SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public bool HasRows
        {
            get { return inner.HasRows; }
        }

        public bool Read()
        {
            return inner.Read();
        }

        public int GetInt32(int ordinal)
        {
            return inner.GetInt32(ordinal);
        }
    }
}
