/*
 * Reads the largest line id from LocalOrderDetails and appends order lines to that table with
 * SqlBulkCopy. Each method takes a fresh connection from the injected factory and releases it
 * before returning, so the class keeps no open connection between calls. The insert path first
 * copies the input into an in-memory DataTable whose column names match the destination. It then
 * streams that table to the server in one WriteToServerAsync call and stamps every row with the
 * same sync time.
 */
using System.Data;
using Dapper;
using Microsoft.Data.SqlClient;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.MainDb;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Data.Repositories.MainDb;

public class LocalOrderDetailsRepository:ILocalOrderDetailsRepository
{
    private readonly IMainAppDbConnectionFactory _mainAppDbConnectionFactory;

    public LocalOrderDetailsRepository(IMainAppDbConnectionFactory mainAppDbConnectionFactory)
    {
        _mainAppDbConnectionFactory = mainAppDbConnectionFactory;
    }

    /// <summary>
    /// Returns the highest stored ItemId, or 0 when the table is empty; a failed query reaches the
    /// caller, so "no rows" and "query failed" stay apart.
    /// </summary>
    public async Task<int> GetMaxStavkaIdAsync(CancellationToken ct = default)
    {
        try
        {
            // Dapper opens the closed connection for the command and closes it afterwards, and the
            // using disposes it when the method returns.
            using var connection = _mainAppDbConnectionFactory.Create();

            // ISNULL turns the NULL that MAX gives on an empty table into 0, so the int conversion
            // always gets a value; with ids 1, 7 and 42 stored, the result is 42.
            return await connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    "SELECT ISNULL(MAX(ItemId), 0) FROM LocalOrderDetails",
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
    /// Appends order lines to dbo.LocalOrderDetails in one bulk copy; null or empty input is a
    /// no-op, and any failure reaches the caller.
    /// </summary>
    public async Task BulkInsertOrdersDetailsAsync(
        IEnumerable<POSSystemOrderDetails>? orderDetails,
        CancellationToken ct = default)
    {
        if (orderDetails is null)
            return;

        // Reuses the caller's collection when it already is a list, so a lazy sequence is
        // enumerated only once and the Count check below does not walk it again.
        var ordersDetailList = orderDetails as IList<POSSystemOrderDetails>
                               ?? orderDetails.ToList();

        if (ordersDetailList.Count == 0)
            return;

        try
        {
            // These column names must equal the first argument of each ColumnMappings.Add below,
            // and their order must match the argument order in Rows.Add.
            var table = new DataTable();
            table.Columns.Add("ItemId", typeof(int));
            table.Columns.Add("ArticleId", typeof(int));
            table.Columns.Add("Amount", typeof(decimal));
            table.Columns.Add("Price", typeof(decimal));
            table.Columns.Add("ReceiptId", typeof(int));
            table.Columns.Add("CalculatedOrderID", typeof(int));
            table.Columns.Add("LastSyncTime", typeof(DateTime));

            // One local-clock timestamp is shared by every row of this call, so all lines written
            // together carry the same LastSyncTime.
            var syncTime = DateTime.Now;

            foreach (var details in ordersDetailList)
            {
                // StornoUserID fills the CalculatedOrderID column. Values are positional, so a
                // reordered argument lands in the wrong column or fails type conversion.
                table.Rows.Add(
                    details.StavkaId,
                    details.ArtikalId,
                    details.Kolicina,
                    details.Cena,
                    details.RacunId,
                    details.StornoUserID,
                    syncTime
                );
            }
            
            // SqlBulkCopy needs a SqlConnection, so this cast throws InvalidCastException if the
            // factory returns any other IDbConnection.
            var connection = (SqlConnection)_mainAppDbConnectionFactory.Create();
            
            try
            {
                await connection.OpenAsync(ct).ConfigureAwait(false);

                // TableLock takes a bulk update lock on the destination for the copy, and the null
                // argument attaches no external transaction.
                using var bulk = new SqlBulkCopy(
                    connection,
                    SqlBulkCopyOptions.TableLock,
                    null);

                bulk.DestinationTableName = "dbo.LocalOrderDetails";
                // Rows go to the server in batches of 5000, so 12000 lines are sent as 5000, 5000
                // and 2000. The timeout is in seconds.
                bulk.BatchSize = 5000;
                bulk.BulkCopyTimeout = 60;

                // Mapping by name lets the destination table keep its own column order.
                bulk.ColumnMappings.Add("ItemId", "ItemId");
                bulk.ColumnMappings.Add("ArticleId", "ArticleId");
                bulk.ColumnMappings.Add("Amount", "Amount");
                bulk.ColumnMappings.Add("Price", "Price");
                bulk.ColumnMappings.Add("ReceiptId", "ReceiptId");
                bulk.ColumnMappings.Add("CalculatedOrderID", "CalculatedOrderID");
                bulk.ColumnMappings.Add("LastSyncTime", "LastSyncTime");

                await bulk.WriteToServerAsync(table, ct).ConfigureAwait(false);
            }
            finally
            {
                // The connection was not declared with using, so this finally is what disposes it
                // on success, failure and cancellation alike.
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
