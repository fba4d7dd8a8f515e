using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Repositories.PosSystemDb;
using Dapper;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Data.Repositories.posSystemRepositories
{
    public class POSSystemOrderDetailsRepository : IPOSSystemOrderDetailsRepository
    {
        private readonly IPosSystemConnectionFactory _posSystemConnectionFactory;

        public POSSystemOrderDetailsRepository(IPosSystemConnectionFactory posSystemConnectionFactory)
        {
            _posSystemConnectionFactory = posSystemConnectionFactory;
        }

        /// <summary>
        /// Incremental read: returns receipt lines with id above lastOrderDetail, in ascending id
        /// order so the caller can use the last id as the next watermark.
        /// </summary>
        public async Task<IEnumerable<POSSystemOrderDetails>> GetPOSSystemOrderDetailsAsync(int lastOrderDetail, CancellationToken ct)
        {
            using var connection = _posSystemConnectionFactory.Create();

            return await connection.QueryAsync<POSSystemOrderDetails>(
         new CommandDefinition("""
                        SELECT
                            D.StavkaId,
                            D.ArtikalId,
                            D.Kolicina,
                            D.Cena,
                            D.RacunId,
                            D.StornoUserID
                        FROM tblRacunDetalji D WITH (NOLOCK)
                        INNER JOIN tblRacuni R WITH (NOLOCK)
                            ON R.RacunId = D.RacunId
                        WHERE
                            D.StavkaId > @lastId
                            AND R.Datum >= DATEADD(DAY, -7, GETDATE())
                        ORDER BY D.StavkaId ASC
                """, new { lastId = lastOrderDetail }, cancellationToken: ct)).ConfigureAwait(false);
        }
    }
}
