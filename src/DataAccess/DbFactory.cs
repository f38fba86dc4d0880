using System;
using System.Configuration;
using System.Data.Common;

namespace Mirara.DataAccess
{
    /// <summary>
    /// Makes the ADO.NET objects of the provider that a connection string names in its providerName.
    /// </summary>
    public static class DbFactory
    {
        /// <summary>
        /// The connection string that parameters are made for: every table of the application is read through its provider.
        /// </summary>
        public const string DefaultConnectionName = "ConnectionString_Track";

        public static DbProviderFactory GetFactory(string connectionName)
        {
            ConnectionStringSettings settings = GetSettings(connectionName);
            return DbProviderFactories.GetFactory(string.IsNullOrEmpty(settings.ProviderName) ? "System.Data.SqlClient" : settings.ProviderName);
        }

        public static ConnectionStringSettings GetSettings(string connectionName)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionName];
            if (settings == null)
            {
                throw new ConfigurationErrorsException("No connection string named " + connectionName);
            }
            return settings;
        }

        /// <summary>
        /// A parameter of the application's provider; a null value goes as DBNull.
        /// </summary>
        public static DbParameter CreateDbParameter(string paramName, object value)
        {
            DbParameter parameter = GetFactory(DefaultConnectionName).CreateParameter();
            parameter.ParameterName = paramName;
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }
    }
}
