/*
 * Tracks open-table items through the print flow in OpenTableItemsTrackings. LockItemsForPrinting
 * records each item once with IsPrinted = 0 under a shared batch id. ConfirmPrintSuccess then
 * flips IsPrinted to 1 for given item ids. HasAnyPrintedItemAsync reports whether any given item,
 * or any item it was split from, is already marked printed.
 */
using System.Data;
using Dapper;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Data.Repositories.MainDb.MainWorkflow;

public class LocalOpenTablesTrackingRepository: ILocalOpenTablesTrackingRepository
{
    private readonly IMainAppDbConnectionFactory _factory;

    public LocalOpenTablesTrackingRepository(IMainAppDbConnectionFactory factory)
    {
        _factory = factory;
    }

    public async Task LockItemsForPrinting(IEnumerable<POSSystemOpenTableItemsDetail> items, CancellationToken ct)
    {
        // One id per call, so every row inserted in this call can be found together by
        // PrintBatchId.
        var batchId = Guid.NewGuid();

        using var conn = _factory.Create();
        // Opened once and reused for every insert in the loop.
        conn.Open();

        foreach (var details in items)
        {
            // NOT EXISTS skips any SingleItemId already tracked, so repeated calls never duplicate
            // a row; the total is quantity times price, e.g. 2 × 3.50 = 7.00.
            await conn.ExecuteAsync(new CommandDefinition(@"
        INSERT INTO OpenTableItemsTrackings (SingleItemId, RazdvajanjeStavkaReferenceID, DatePrinted, IsPrinted, WaiterName, TotalBySingleItemIdId, PrintBatchId)
        SELECT @SingleItemId, @RazdvajanjeStavkaReferenceID, GETDATE(), 0, @WaiterName, @TotalBySingleItemIdId, @PrintBatchId
        WHERE NOT EXISTS (SELECT 1 FROM OpenTableItemsTrackings WHERE SingleItemId = @SingleItemId);",
                new
                {
                    SingleItemId = details.StavkaId,
                    RazdvajanjeStavkaReferenceID = details.RazdvajanjeStavkaReferenceID,
                    WaiterName = details.WaiterName,
                    TotalBySingleItemIdId = details.Kolicina * details.Cena,
                    PrintBatchId = batchId
                },
                cancellationToken: ct))
                .ConfigureAwait(false);
        }
    }

    public async Task ConfirmPrintSuccess(IEnumerable<int> stavkaIds, CancellationToken ct)
    {
        using var conn = _factory.Create();

        // Dapper expands @stavkaIds into one parameter per id for the IN list.
        await conn.ExecuteAsync(new CommandDefinition(
                "UPDATE OpenTableItemsTrackings SET IsPrinted = 1 WHERE SingleItemId IN @stavkaIds",
                new { stavkaIds },
                cancellationToken: ct))
            .ConfigureAwait(false);
    }

    public async Task<bool> HasAnyPrintedItemAsync(
        IEnumerable<int> stavkaIds,
        IEnumerable<int?> razdvajanjeRefIds,
        CancellationToken ct)
    {
        using var conn = _factory.Create();
        conn.Open();

        // Direct check first: any listed item already printed ends the search.
        int count = await conn.ExecuteScalarAsync<int>(new CommandDefinition(
            "SELECT COUNT(1) FROM OpenTableItemsTrackings WHERE SingleItemId IN @stavkaIds AND IsPrinted = 1",
            new { stavkaIds },
            cancellationToken: ct)).ConfigureAwait(false);

        if (count > 0)
            return true;

        // Nulls are dropped and repeats removed, so [null, 5, 5] becomes [5], and a list with no
        // reference ids skips the second query.
        var refIds = razdvajanjeRefIds.Where(id => id.HasValue).Select(id => id!.Value).Distinct().ToList();
        if (refIds.Count == 0)
            return false;

        // The referenced split-source items count as printed when their own tracking row has
        // IsPrinted = 1.
        return await conn.ExecuteScalarAsync<int>(new CommandDefinition(
            "SELECT COUNT(1) FROM OpenTableItemsTrackings WHERE SingleItemId IN @refIds AND IsPrinted = 1",
            new { refIds },
            cancellationToken: ct)).ConfigureAwait(false) > 0;
    }
}
