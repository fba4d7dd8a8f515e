/*
 * Reads articles from the POS system database whose ID is above a given last-synced ID, so each
 * sync round fetches only rows it has not copied yet.
 */
using Dapper;
using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Repositories.PosSystemDb;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Data.Repositories.posSystemRepositories
{


    public class POSSystemArticlesRepository : IPosSystemArticlesRepository
    {
        private readonly IPosSystemConnectionFactory _posSystemConnectionFactory;

        public POSSystemArticlesRepository(IPosSystemConnectionFactory posSystemConnectionFactory)
        {
            _posSystemConnectionFactory = posSystemConnectionFactory;
        }

        //Get Articles From POSSystem newer than the last synced ID
        public async Task<IEnumerable<POSSystemArticles>> GetPOSSystemArticlesAsync(int lastArticleId, CancellationToken ct)
        {
            using var connection = _posSystemConnectionFactory.Create();

            // A row is returned only when its ID is above @lastId, its TipArtiklaID is not 0 and
            // its Cena1 is positive. Rows come in ascending ID order, so the last one holds the
            // highest ID. NOLOCK reads without waiting on other sessions' locks, so rows from
            // transactions that have not committed yet can appear.
            const string sql = @"
                    SELECT ArtikalId, NazivArtikla, Cena1
                    FROM tblArtikli WITH (NOLOCK) 
                    WHERE ArtikalId > @lastId
                    AND TipArtiklaID <> 0
                    AND Cena1 > 0
                    ORDER BY ArtikalId ASC";

            // The Buffered flag loads every row before returning, so the result is still readable
            // after the using block closes the connection. The token can cancel the running
            // command.
            return await connection.QueryAsync<POSSystemArticles>(
                new CommandDefinition(sql, new { lastId = lastArticleId }, flags: CommandFlags.Buffered, cancellationToken: ct)
            ).ConfigureAwait(false);
        }
    }
}
