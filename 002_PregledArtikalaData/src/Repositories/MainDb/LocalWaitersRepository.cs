/*
 * Reads the highest user id from LocalWaiters and bulk-appends waiter rows to that table. Every
 * call creates and disposes its own connection through the injected factory. The insert copies
 * each waiter's id, username, password and level into a DataTable, adds one shared sync time, and
 * writes the table with SqlBulkCopy using name-based column mappings.
 */
using System.Data;
using Dapper;
using Microsoft.Data.SqlClient;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.MainDb;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Data.Repositories.MainDb;

public class LocalWaitersRepository:ILocalWaitersRepository
{
    
    private readonly IMainAppDbConnectionFactory _mainAppDbConnectionFactory;

    public LocalWaitersRepository(IMainAppDbConnectionFactory mainAppDbConnectionFactory)
    {
        _mainAppDbConnectionFactory = mainAppDbConnectionFactory;
    }

    /// <summary>
    /// Highest stored UserID, or 0 when empty; errors reach the caller.
    /// </summary>
    public async Task<int> GetMaxUserIdAsync(CancellationToken ct = default)
    {
        try
        {
            // Dapper opens the closed connection for the command, and the using disposes it when
            // the method exits.
            using var connection = _mainAppDbConnectionFactory.Create();

            // ISNULL makes an empty table return 0 instead of NULL; with users 2 and 5 stored, the
            // result is 5.
            return await connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    "SELECT ISNULL(MAX(UserID), 0) FROM LocalWaiters",
                    cancellationToken: ct
                )
            ).ConfigureAwait(false);

        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Appends waiters to dbo.LocalWaiters as given; null or empty input is skipped and errors
    /// reach the caller.
    /// </summary>
    public async Task BulkInsertWaitersAsync(
        IEnumerable<POSSystemWaiters>? waiters,
        CancellationToken ct = default)
    {
        if (waiters is null)
            return;

        // Avoids copying a list the caller already built and enumerates any other sequence only
        // once.
        var waitersList = waiters as IList<POSSystemWaiters>
                          ?? waiters.ToList();

        if (waitersList.Count == 0)
            return;

        try
        {
            // Column names and order here must stay in step with Rows.Add and the ColumnMappings
            // below.
            var table = new DataTable();
            table.Columns.Add("UserID", typeof(int));
            table.Columns.Add("Username", typeof(string));
            table.Columns.Add("Password", typeof(string));
            table.Columns.Add("Level", typeof(int));
            table.Columns.Add("LastSyncTime", typeof(DateTime));

            // One local timestamp for the whole call, so all waiters written together share
            // LastSyncTime.
            var syncTime = DateTime.Now;

            foreach (var waiter in waitersList)
            {
                // Values are positional and follow the column order above; the password is written
                // as it arrives.
                table.Rows.Add(
                    waiter.UserID,
                    waiter.Username,
                    waiter.Password,
                    waiter.Level,
                    syncTime
                );
            }
            
            // The cast throws InvalidCastException unless the factory returns a SqlConnection.
            var connection = (SqlConnection)_mainAppDbConnectionFactory.Create();
            
            try
            {
                await connection.OpenAsync(ct).ConfigureAwait(false);

                // TableLock holds a bulk update lock on dbo.LocalWaiters for the copy, and the
                // copy runs without an external transaction.
                using var bulk = new SqlBulkCopy(
                    connection,
                    SqlBulkCopyOptions.TableLock,
                    null);

                bulk.DestinationTableName = "dbo.LocalWaiters";
                // Rows are sent 5000 per batch, and the copy times out after 60 seconds.
                bulk.BatchSize = 5000;
                bulk.BulkCopyTimeout = 60;

                bulk.ColumnMappings.Add("UserID", "UserID");
                bulk.ColumnMappings.Add("Username", "Username");
                bulk.ColumnMappings.Add("Password", "Password");
                bulk.ColumnMappings.Add("Level", "Level");
                bulk.ColumnMappings.Add("LastSyncTime", "LastSyncTime");

                await bulk.WriteToServerAsync(table, ct).ConfigureAwait(false);
            }
            finally
            {
                // This finally disposes the connection on every exit path, including cancellation.
                await connection.DisposeAsync();
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            throw;
        }
    }
}
