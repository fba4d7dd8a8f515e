/*
 * Checks that the POS system database is reachable by opening a connection through the POS factory
 * and running `SELECT DB_NAME()`. Opening and querying share one timeout. Failures inside the
 * check come back as a false flag with a message instead of being thrown.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using PregledArtikala.Application.ConnectionsCheck.POSSystemConnectionCheck;
using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Interfaces;
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace PregledArtikala.Data.Connections.CheckDbConnections.POSSystemConnectionCheck
{
    public class PosSystemConnectionCheck : IPosSystemConnectionCheck
    {
        #region Constructor

        private readonly IPosSystemConnectionFactory _posSystemConnectionFactory;
        private readonly int _timeoutSeconds;

        public PosSystemConnectionCheck(IPosSystemConnectionFactory posSystemConnectionFactory,
            IDatabaseConnectionSettings dbSettings)
        {
            _posSystemConnectionFactory = posSystemConnectionFactory;
            // The timeout is at least 10 seconds. A configured 5 becomes 10.
            _timeoutSeconds = Math.Max(10, dbSettings.ConnectionCheckTimeoutSeconds);
        }

        #endregion

        /// <summary>
        /// The override goes straight to the factory. When it is null, the factory falls back to
        /// the POS connection string from settings.
        /// </summary>
        public async Task<(bool ok, string dbName)> GetCurrentDatabaseNameAsync(
            string connectionStringOverride = null)
        {
            // Both the open and the query draw on this one deadline, so time spent opening
            // shortens what the query gets.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
            {
                // The factory's InvalidOperationException for an empty or missing connection
                // string is caught below and reported as "Unexpected: …".
                try
                {
                    using IDbConnection connection = _posSystemConnectionFactory.Create(connectionStringOverride);

                    // Open connection
                    if (connection is DbConnection dbConn)
                        await dbConn.OpenAsync(cts.Token).ConfigureAwait(false);
                    else
                        connection.Open();

                    // Query DB name
                    var dbName = await connection.QueryFirstOrDefaultAsync<string>(
                        new CommandDefinition("SELECT DB_NAME()", cancellationToken: cts.Token)
                    ).ConfigureAwait(false);

                    // True only for a non-blank name. A null result is reported as "Unknown" with
                    // false.
                    return (!string.IsNullOrWhiteSpace(dbName), dbName ?? "Unknown");
                }
                catch (OperationCanceledException)
                {
                    return (false, "Timeout");
                }
                catch (SqlException ex)
                {
                    return (false, $"SQL error: {ex.Message}");
                }
                catch (Exception ex)
                {
                    return (false, $"Unexpected: {ex.Message}");
                }
            }
        }
    }
}
