/*
 * Builds unopened SQL Server connections for the POS system database, using the configured POS
 * connection string unless an override is passed.
 */
using Microsoft.Data.SqlClient;
using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Interfaces;
using System;
using System.Data;

namespace PregledArtikala.Data.Connections.CreateDbConnections.posSystem
{
    public class PosSystemConnectionFactory : IPosSystemConnectionFactory
    {
        private readonly IDatabaseConnectionSettings _dbSettings;

        public PosSystemConnectionFactory(IDatabaseConnectionSettings dbSettings)
        {
            _dbSettings = dbSettings;
        }


        /// <summary>
        /// An empty or whitespace override is not swapped for the setting, because `??` reacts only
        /// to null, so it throws. The returned connection is closed, and the caller opens and
        /// disposes it.
        /// </summary>
        public IDbConnection Create(string connectionStringOverride = null)
        {
            var conn = connectionStringOverride ?? _dbSettings.POSSystemDbConnectionString;
            if (string.IsNullOrWhiteSpace(conn))
            {
                throw new InvalidOperationException("POSSystemDb connection string is missing!");
            }

            return new SqlConnection(conn);

        }
    }
}
