/*
 * Builds unopened SQL Server connections for the main application database, taking the connection
 * string from settings unless the caller supplies one.
 */
using Microsoft.Data.SqlClient;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Interfaces;
using System;
using System.Data;

namespace PregledArtikala.Data.Connections.CreateDbConnections.MainAppDb
{
    public class MainAppDbConnectionFactory : IMainAppDbConnectionFactory
    {
        private readonly IDatabaseConnectionSettings _dbSettings;

        public MainAppDbConnectionFactory(IDatabaseConnectionSettings dbSettings)
        {
            _dbSettings = dbSettings;
        }

        /// <summary>
        /// The caller owns the returned connection and must open and dispose it. `??` replaces only
        /// null, so an empty override is not replaced by settings and throws below.
        /// </summary>
        public IDbConnection Create(string connectionStringOverride = null)
        {

            var conn = connectionStringOverride ?? _dbSettings.MainAppDbConnectionString;
            if (string.IsNullOrWhiteSpace(conn))
            {
                throw new InvalidOperationException("MainDb connection string is missing!");
            }
            return new SqlConnection (conn);

        }
    }
}
