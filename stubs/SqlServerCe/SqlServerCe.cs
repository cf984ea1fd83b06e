// Stand-in for Microsoft SQL Server Compact's System.Data.SqlServerCe, which is not served here and has
// no build for this platform. It holds only the members that the program calls, and each hands its work to
// SQLite through Mono.Data.Sqlite; that provider's classes are sealed, so these wrap them.
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to the database file that the connection string's Data Source names.
    /// </summary>
    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection connection;

        public SqlCeConnection(string connectionString)
        {
            connection = new SqliteConnection(connectionString);
        }

        public void Open()
        {
            connection.Open();
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public sealed class SqlCeCommand : IDisposable
    {
        internal readonly SqliteCommand command;
        private readonly SqlCeParameterCollection parameters;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            command = new SqliteCommand(commandText, connection.connection);
            parameters = new SqlCeParameterCollection(command.Parameters);
        }

        public SqlCeParameterCollection Parameters { get { return parameters; } }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    public sealed class SqlCeParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal SqlCeParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public void AddWithValue(string parameterName, object value)
        {
            parameters.AddWithValue(parameterName, value);
        }
    }

    public sealed class SqlCeDataAdapter : IDisposable
    {
        internal readonly SqliteDataAdapter adapter;
        private readonly SqlCeCommand selectCommand;

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
        {
            selectCommand = new SqlCeCommand(selectCommandText, selectConnection);
            adapter = new SqliteDataAdapter(selectCommand.command);
        }

        public SqlCeCommand SelectCommand { get { return selectCommand; } }

        public int Fill(DataTable dataTable)
        {
            return adapter.Fill(dataTable);
        }

        public int Update(DataTable dataTable)
        {
            return adapter.Update(dataTable);
        }

        public void Dispose()
        {
            adapter.Dispose();
            selectCommand.Dispose();
        }
    }

    /// <summary>
    /// Gives the adapter the insert, update and delete commands for the table that its select reads.
    /// </summary>
    public sealed class SqlCeCommandBuilder : IDisposable
    {
        private readonly SqliteCommandBuilder builder;

        public SqlCeCommandBuilder(SqlCeDataAdapter adapter)
        {
            builder = new SqliteCommandBuilder(adapter.adapter);
        }

        public void Dispose()
        {
            builder.Dispose();
        }
    }

    public sealed class SqlCeEngine
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Creates the empty database file.
        /// </summary>
        public void CreateDatabase()
        {
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
            }
        }
    }
}
