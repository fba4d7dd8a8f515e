/*
 * Checks that the main application database is reachable by opening a connection through the main
 * factory and asking the server for its current database name with `SELECT DB_NAME()`. Opening and
 * querying share one time budget. Timeouts, SQL errors and other exceptions raised inside the
 * check come back as a false flag with a message instead of being thrown.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.ConnectionsCheck.MainDbConnectionCheck;
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace PregledArtikala.Data.Connections.CheckDbConnections.MainDbConnectionCheck
{
    public class MainDbConnectionCheck : IMainDbConnectionCheck
    {
        #region Constructor

        private readonly IMainAppDbConnectionFactory _mainDbConnectionFactory;
        private readonly IDatabaseConnectionSettings _dbSettings;
        private readonly int _timeoutSeconds;

        public MainDbConnectionCheck(IMainAppDbConnectionFactory mainDbConnectionFactory,
            IDatabaseConnectionSettings dbSettings)
        {
            _mainDbConnectionFactory = mainDbConnectionFactory;
            _dbSettings = dbSettings;
            // Configured values below 10, including zero and negatives, are raised to 10. For
            // example, 3 becomes 10 and 30 stays 30.
            _timeoutSeconds = Math.Max(10, _dbSettings.ConnectionCheckTimeoutSeconds);
        }

        #endregion

        /// <summary>
        /// The flag is true only when the server returns a non-blank name. The string holds that
        /// name, "Unknown" for a null result, or a timeout or error message.
        /// </summary>
        public async Task<(bool ok, string dbName)> GetCurrentDatabaseNameAsync(string connectionStringOverride = null)
        {
            // Select correct connection string:
            string connectionString = connectionStringOverride ?? _dbSettings.MainAppDbConnectionString;

            // One token covers both the open and the query, so they share the budget. If opening
            // takes 8 of 10 seconds, the query has 2 left.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
            {
                // A missing connection string makes the factory throw InvalidOperationException
                // inside this block, which is reported through the general catch as "Unexpected:
                // …".
                try
                {
                    using IDbConnection connection = _mainDbConnectionFactory.Create(connectionString);

                    // Open the connection
                    if (connection is DbConnection dbConn)
                        await dbConn.OpenAsync(cts.Token).ConfigureAwait(continueOnCapturedContext: false);
                    else
                        connection.Open();

                    // REAL DATABASE NAME QUERY:
                    var name = await connection.QueryFirstOrDefaultAsync<string>(
                        new CommandDefinition("SELECT DB_NAME()", cancellationToken: cts.Token)
                    ).ConfigureAwait(continueOnCapturedContext: false);

                    // A whitespace-only name gives false but is still returned unchanged, not
                    // replaced by "Unknown".
                    return (!string.IsNullOrWhiteSpace(name), name ?? "Unknown");
                }
                catch (OperationCanceledException)
                {
                    // TaskCanceledException derives from OperationCanceledException, so
                    // cancellation raised by the timeout token in either step ends up here.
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
