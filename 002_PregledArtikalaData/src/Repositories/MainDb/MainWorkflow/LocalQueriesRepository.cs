/*
 * Serves the read-side queries that join the local order tables. One method lists the lines of a
 * single receipt with article names and a waiter name. The other lists every order, newest first,
 * with its line total and print state from OrdersTrackings. Each call uses its own connection from
 * the injected factory.
 */
using Dapper;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Entity.DTO;
using PregledArtikala.Entity.Models.Local;

namespace PregledArtikala.Data.Repositories.MainDb.MainWorkflow;

public class LocalQueriesRepository: ILocalQueriesRepository
{
    private readonly IMainAppDbConnectionFactory _mainAppDbConnectionFactory;
    
    public LocalQueriesRepository
    (IMainAppDbConnectionFactory mainAppDbConnectionFactory)
    {
        _mainAppDbConnectionFactory = mainAppDbConnectionFactory;
    }
    
    /// <summary>
    /// Lines of one receipt sorted by article name; an unknown receipt gives an empty list, and
    /// errors reach the caller.
    /// </summary>
    public async Task<List<LocalDbOrderDetails>> GetOrderDetailsByIdAsync
        (int racunId, CancellationToken ct)
    {
        try
        {
            using var connection = _mainAppDbConnectionFactory.Create();
            // The inner joins drop any line whose article or order header is missing locally. The
            // LEFT JOIN keeps lines even when the waiter is unknown.
            var orderDetails = await connection.QueryAsync<LocalDbOrderDetails
            >(
                new CommandDefinition(
                    @"
                     SELECT
                        A.ArticleName AS NazivArtikla,
                        C.OrderDate AS Datum,
                        B.Price AS PojedinacnaCena,
                        B.Amount AS Kolicina,
                        UkupnaCena = B.Amount * B.Price,
                        B.ReceiptId AS RacunId,
                        ISNULL(NULLIF(W.Username, ''), ISNULL(NULLIF(C.Username, ''), '-')) AS WaiterName
                    FROM LocalOrderDetails B
                    INNER JOIN LocalArticles A ON A.ArticleId = B.ArticleId
                    INNER JOIN LocalOrders   C ON C.ReceiptId = B.ReceiptId
                    LEFT  JOIN LocalWaiters  W ON W.UserID    = C.UserId
                    WHERE B.ReceiptId = @RacunId
                    ORDER BY A.ArticleName;",
                    new { RacunId = racunId },
                    cancellationToken: ct
                )
            ).ConfigureAwait(false);

            // Dapper's result is copied into a List to match the declared return type.
            return orderDetails.ToList();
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
    /// Newest orders first, each with its print state; errors reach the caller.
    /// </summary>
    public async Task<IEnumerable<OrderSummaryDTO>> GetOrderSummariesAsync(CancellationToken ct)
    {
        try
        {
            using var connection = _mainAppDbConnectionFactory.Create();

            // The subquery sums only lines with CalculatedOrderID = 0, e.g. 2 × 5.00 + 1 × 3.00 =
            // 13.00, and gives NULL for an order with no such lines. ISNULL reports untracked
            // orders as not printed (0).
            return await connection.QueryAsync<OrderSummaryDTO>(
                new CommandDefinition(
                    @"
                        SELECT 
                          C.ReceiptId as RacunId, 
                          C.OrderDate as Datum, 
                          C.ReceiptTypeID as TipRacunaID, 
                          (SELECT SUM(Price * Amount) FROM LocalOrderDetails WHERE ReceiptId = C.ReceiptId and CalculatedOrderID = 0) AS UkupnaCena,
                          ISNULL(T.IsPrinted, 0) AS IsPrinted
                      FROM LocalOrders C
                      LEFT JOIN OrdersTrackings T ON T.OrderNumber = C.ReceiptId
                      ORDER BY C.OrderDate DESC",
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
}
