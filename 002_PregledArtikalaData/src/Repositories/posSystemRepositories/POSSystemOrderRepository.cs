using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Repositories.PosSystemDb;
using PregledArtikala.Entity.Models.POSSystem;
using Dapper;

namespace PregledArtikala.Data.Repositories.posSystemRepositories
{
    public class POSSystemOrderRepository : IPOSSystemOrderRepository
    {
        private readonly IPosSystemConnectionFactory _posSystemConnectionFactory;

        public POSSystemOrderRepository(IPosSystemConnectionFactory posSystemConnectionFactory)
        {
            _posSystemConnectionFactory = posSystemConnectionFactory;
        }

        /// <summary>
        /// Incremental read of receipts with id above lastOrderId, ascending, limited to the last
        /// seven days and excluding receipt type 14.
        /// </summary>
        public async Task<IEnumerable<POSSystemOrder>> GetPOSSystemOrdersAsync(int lastOrderId, CancellationToken ct)
        {
            using var connection = _posSystemConnectionFactory.Create();

            return await connection.QueryAsync<POSSystemOrder>(
                new CommandDefinition("""
                        SELECT
                            R.RacunId,
                            R.Datum,
                            R.BrojRacuna,
                            R.UserId,
                            R.TipRacunaID,
                            R.StornoPorudzbine,
                            U.UserName AS Username
                        FROM tblRacuni R WITH (NOLOCK)
                        LEFT JOIN tblUsers U WITH (NOLOCK)
                            ON U.UserID = R.UserId
                        WHERE
                            R.RacunId > @lastId
                            AND R.TipRacunaID <> 14
                            AND R.Datum >= DATEADD(DAY, -7, GETDATE())
                        ORDER BY R.RacunId ASC
                """, new { lastId = lastOrderId }, cancellationToken: ct)).ConfigureAwait(false);
        }
    }
}
