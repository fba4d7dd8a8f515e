/*
 * Sums printed open-table items from the main database per waiter for today and yesterday. It
 * counts distinct print batches and adds up item totals, grouped by waiter name and ordered by the
 * most recent print.
 */
using Dapper;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Entity.DTO;

namespace PregledArtikala.Data.Repositories.MainDb.MainWorkflow
{
    public class LocalTotalRepository : ILocalTotalRepository
    {
        private readonly IMainAppDbConnectionFactory _factory;

        public LocalTotalRepository(IMainAppDbConnectionFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// A null waiterName returns every waiter. A value filters to that exact name.
        /// </summary>
        public async Task<IEnumerable<PrintedTableTotalDto>> GetPrintedTableTotalsAsync(string? waiterName, CancellationToken ct)
        {
            // DateTime.Today is local midnight, so the window runs from yesterday's midnight
            // onward. Today's bucket has no upper bound.
            DateTime today = DateTime.Today;
            DateTime yesterday = today.AddDays(-1);



            // With no override, the factory uses the main connection string. Dapper opens the
            // closed connection for the query and closes it again afterwards.
            using var conn = _factory.Create();

            // Example: batch 7 printed today holds three items worth 4, 5 and 6. That gives
            // TodayOrdersCount 1 and TodayTotalAmount 15. A waiter who printed only yesterday
            // still appears, with today's values at 0.
            const string sql = @"
                    SELECT
                        T.WaiterName,
                        MAX(T.DatePrinted) AS LastPrinted,

                        -- TODAY: Count distinct print jobs, not items
                        COUNT(DISTINCT CASE 
                            WHEN T.DatePrinted >= @todayStart THEN T.PrintBatchId 
                        END) AS TodayOrdersCount,

                        COALESCE(SUM(CASE 
                            WHEN T.DatePrinted >= @todayStart THEN T.TotalBySingleItemIdId 
                            ELSE 0 
                        END), 0) AS TodayTotalAmount,

                        -- YESTERDAY: Count distinct print jobs, not items
                        COUNT(DISTINCT CASE 
                            WHEN T.DatePrinted >= @yesterdayStart AND T.DatePrinted < @todayStart THEN T.PrintBatchId 
                        END) AS YesterdayOrdersCount,

                        COALESCE(SUM(CASE 
                            WHEN T.DatePrinted >= @yesterdayStart AND T.DatePrinted < @todayStart THEN T.TotalBySingleItemIdId 
                            ELSE 0 
                        END), 0) AS YesterdayTotalAmount

                    FROM OpenTableItemsTrackings T
                    WHERE T.IsPrinted = 1
                      AND (@waiterName IS NULL OR T.WaiterName = @waiterName)
                      AND T.DatePrinted >= @yesterdayStart
                    GROUP BY T.WaiterName
                    ORDER BY LastPrinted DESC";

            // Dapper buffers results by default, so all rows are read before the `using` disposes
            // the connection.
            return await conn.QueryAsync<PrintedTableTotalDto>(
                     new CommandDefinition(sql, new { waiterName,
                           todayStart = today, yesterdayStart = yesterday }, cancellationToken: ct)).ConfigureAwait(false);


        }
    }
}
