using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Repositories.PosSystemDb;
using PregledArtikala.Entity.Models.POSSystem;
using Dapper;

namespace PregledArtikala.Data.Repositories.posSystemRepositories
{
    public class PosSystemOpenTablesRepository : IPosSystemOpenTablesRepository
    {
        private readonly IPosSystemConnectionFactory _posSystemConnectionFactory;

        public PosSystemOpenTablesRepository(IPosSystemConnectionFactory posSystemConnectionFactory)
        {
            _posSystemConnectionFactory = posSystemConnectionFactory;
        }

        /// <summary>
        /// Lists tables that have open lines; isAdmin sends a NULL waiter filter so all waiters'
        /// tables are returned.
        /// </summary>
        public async Task<IEnumerable<POSSystemOpenTables>> GetOpenTablesAsync(int waiterId, bool isAdmin, CancellationToken ct)
        {
            using var connection = _posSystemConnectionFactory.Create();
            return await connection.QueryAsync<POSSystemOpenTables>(
            new CommandDefinition("""
               WITH TableDetails AS (
                        SELECT 
                            SpratID as Region, 
                            StoID as TableID, 
                            Naziv as TableName,  
                            ISNULL((SELECT SUM(Kolicina * Cena) FROM dbo.tblTempPorudzbina WHERE Stornirano <> 1 AND StoID = dbo.tblSto.StoID), 0) AS TableTotal,  
                            ISNULL((SELECT TOP (1) u.PrezimeiIme FROM dbo.tblUsers u INNER JOIN dbo.tblTempPorudzbina tp ON u.UserID = tp.UserID WHERE tp.StoID = dbo.tblSto.StoID ORDER BY tp.StavkaID), '-') AS WaiterName,
                            ISNULL((SELECT TOP (1) u.UserID FROM dbo.tblUsers u INNER JOIN dbo.tblTempPorudzbina tp ON u.UserID = tp.UserID WHERE tp.StoID = dbo.tblSto.StoID ORDER BY tp.StavkaID), 0) AS WaiterId,
                            ISNULL((SELECT COUNT(DISTINCT Grupa) FROM dbo.tblTempPorudzbina WHERE StoID = dbo.tblSto.StoID AND Stornirano <> 1), 0) AS GroupCount
                        FROM dbo.tblSto
                    )
                    SELECT * FROM TableDetails
                    WHERE WaiterId <> 0 
                      AND (@WaiterId IS NULL OR WaiterId = @WaiterId)
                    ORDER BY substring(TableName, 0, patindex('%[0-9]%', TableName)) + 
                             right('00000' + substring(TableName, patindex('%[0-9]%', TableName), len(TableName)), 5)
    """, new
    {
        WaiterId = isAdmin ? null : (int?)waiterId
    }, cancellationToken: ct)).ConfigureAwait(false);
        }
    }
}
