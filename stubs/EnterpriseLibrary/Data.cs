// Stand-in for Enterprise Library Data (Microsoft.Practices.EnterpriseLibrary.Data), which no
// registry here serves. Only the members that HcUtility calls; the work is handed on to the
// ADO.NET provider that the app's config names for the connection string.
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        /// <summary>
        /// The database named by the appSettings key "defaultDatabase".
        /// </summary>
        public static Database CreateDatabase()
        {
            return CreateDatabase(ConfigurationManager.AppSettings["defaultDatabase"]);
        }

        /// <summary>
        /// The named entry of connectionStrings, with the factory of its providerName.
        /// </summary>
        public static Database CreateDatabase(string name)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
            {
                throw new ConfigurationErrorsException("No connection string named '" + name + "' is configured.");
            }
            return new Database(settings.ConnectionString, DbProviderFactories.GetFactory(settings.ProviderName));
        }
    }

    public class Database
    {
        // T-SQL's convert(bigint, x), which MariaDB cannot parse; the only form rewritten.
        private static readonly Regex ConvertBigint = new Regex(@"convert\s*\(\s*bigint\s*,\s*([^()]+?)\s*\)", RegexOptions.IgnoreCase);

        private readonly string connectionString;
        private readonly DbProviderFactory factory;

        internal Database(string connectionString, DbProviderFactory factory)
        {
            this.connectionString = connectionString;
            this.factory = factory;
        }

        public DbConnection CreateConnection()
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            return CreateCommand(CommandType.Text, ConvertBigint.Replace(query, "convert($1, signed)"));
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return CreateCommand(CommandType.StoredProcedure, storedProcedureName);
        }

        private DbCommand CreateCommand(CommandType type, string text)
        {
            DbCommand command = factory.CreateCommand();
            command.CommandType = type;
            command.CommandText = text;
            return command;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            AddParameter(command, name, dbType, 0, ParameterDirection.Input, value);
        }

        public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            AddParameter(command, name, dbType, size, ParameterDirection.Output, null);
        }

        private void AddParameter(DbCommand command, string name, DbType dbType, int size, ParameterDirection direction, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Size = size;
            parameter.Direction = direction;
            parameter.Value = value ?? System.DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public object GetParameterValue(DbCommand command, string name)
        {
            return command.Parameters[name].Value;
        }

        /// <summary>
        /// Runs the command on a connection of its own, opened and closed here.
        /// </summary>
        public int ExecuteNonQuery(DbCommand command)
        {
            using (DbConnection connection = CreateConnection())
            {
                connection.Open();
                command.Connection = connection;
                return command.ExecuteNonQuery();
            }
        }

        public int ExecuteNonQuery(DbCommand command, DbTransaction transaction)
        {
            command.Connection = transaction.Connection;
            command.Transaction = transaction;
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the command on a connection of its own, which closes with the reader.
        /// </summary>
        public IDataReader ExecuteReader(DbCommand command)
        {
            DbConnection connection = CreateConnection();
            connection.Open();
            command.Connection = connection;
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
}
