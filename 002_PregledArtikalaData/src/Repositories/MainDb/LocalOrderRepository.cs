/*
 * Reads the highest receipt id from LocalOrders and bulk-appends order headers to that table. Each
 * method creates its own connection from the injected factory and disposes it before returning.
 * BulkInsertOrdersAsync fills a DataTable in the shape of the destination, with one shared sync
 * time for all rows. It then pushes the table through SqlBulkCopy using explicit name mappings.
 */
using System.Data;
using Dapper;
using Microsoft.Data.SqlClient;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.MainDb;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Data.Repositories.MainDb;

public class LocalOrderRepository:ILocalOrderRepository
{
    
    private readonly IMainAppDbConnectionFactory _mainAppDbConnectionFactory;

    public LocalOrderRepository(IMainAppDbConnectionFactory mainAppDbConnectionFactory)
    {
        _mainAppDbConnectionFactory = mainAppDbConnectionFactory;
    }

    /// <summary>
    /// Returns the highest stored ReceiptId, or 0 for an empty table; errors reach the caller.
    /// </summary>
    public async Task<int> GetMaxRacunIdAsync(CancellationToken ct = default)
    {
        try
        {
            // Dapper opens this connection for the command if it is closed, and the using disposes
            // it on exit.
            using var connection = _mainAppDbConnectionFactory.Create();

            // With no rows, MAX is NULL and ISNULL replaces it by 0; with receipts 3 and 9 stored,
            // the result is 9.
            return await connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    "SELECT ISNULL(MAX(ReceiptId), 0) FROM LocalOrders",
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
    /// Appends orders to dbo.LocalOrders; null or empty input does nothing, and errors reach the
    /// caller.
    /// </summary>
    public async Task BulkInsertOrdersAsync(
        IEnumerable<POSSystemOrder>? orders,
        CancellationToken ct = default)
    {
        if (orders is null)
            return;

        // A list passed in is used as is; any other sequence is materialised once, so it is not
        // enumerated twice.
        var ordersList = orders as IList<POSSystemOrder>
                         ?? orders.ToList();

        if (ordersList.Count == 0)
            return;

        try
        {
            // The names added here are the source side of the ColumnMappings below, and the column
            // order fixes the argument order expected by Rows.Add.
            var table = new DataTable();
            table.Columns.Add("ReceiptId", typeof(int));
            table.Columns.Add("OrderDate", typeof(DateTime));
            table.Columns.Add("ReceiptNumber", typeof(int));
            table.Columns.Add("UserId", typeof(int));
            table.Columns.Add("Username", typeof(string));
            table.Columns.Add("CalculatedOrder", typeof(decimal));
            table.Columns.Add("ReceiptTypeID", typeof(int));
            table.Columns.Add("LastSyncTime", typeof(DateTime));

            // Taken once from the local clock, so every order in this call gets an identical
            // LastSyncTime.
            var syncTime = DateTime.Now;

            foreach (var order in ordersList)
            {
                // StornoPorudzbine is written into the CalculatedOrder decimal column. The
                // arguments follow the column order above.
                table.Rows.Add(
                    order.RacunId,
                    order.Datum,
                    order.BrojRacuna,
                    order.UserId,
                    order.Username,
                    order.StornoPorudzbine,
                    order.TipRacunaID,
                    syncTime
                );
            }
            
            // The factory result must be a SqlConnection, or this cast throws before anything is
            // opened.
            var connection = (SqlConnection)_mainAppDbConnectionFactory.Create();
            
            try
            {
                await connection.OpenAsync(ct).ConfigureAwait(false);

                // TableLock holds a bulk update lock on dbo.LocalOrders while copying, and no
                // external transaction is passed.
                using var bulk = new SqlBulkCopy(
                    connection,
                    SqlBulkCopyOptions.TableLock,
                    null);

                bulk.DestinationTableName = "dbo.LocalOrders";
                // Batches of 5000 rows, so 7500 orders go as 5000 then 2500, with a 60-second
                // limit on the copy.
                bulk.BatchSize = 5000;
                bulk.BulkCopyTimeout = 60;

                bulk.ColumnMappings.Add("ReceiptId", "ReceiptId");
                bulk.ColumnMappings.Add("OrderDate", "OrderDate");
                bulk.ColumnMappings.Add("ReceiptNumber", "ReceiptNumber");
                bulk.ColumnMappings.Add("UserId", "UserId");
                bulk.ColumnMappings.Add("Username", "Username");
                bulk.ColumnMappings.Add("CalculatedOrder", "CalculatedOrder");
                bulk.ColumnMappings.Add("ReceiptTypeID", "ReceiptTypeID");
                bulk.ColumnMappings.Add("LastSyncTime", "LastSyncTime");

                await bulk.WriteToServerAsync(table, ct).ConfigureAwait(false);
            }
            finally
            {
                // This finally disposes the connection whether the copy succeeds, throws or is
                // cancelled.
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
