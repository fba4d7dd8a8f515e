using Microsoft.Data.SqlClient;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.MainDb;
using PregledArtikala.Entity.Models.POSSystem;
using Dapper;
using System.Data;

namespace PregledArtikala.Data.Repositories.MainDb
{
    public class LocalArticlesRepository : ILocalArticlesRepository
    {
        private readonly IMainAppDbConnectionFactory _mainAppDbConnectionFactory;

        public LocalArticlesRepository(IMainAppDbConnectionFactory mainAppDbConnectionFactory)
        {
            _mainAppDbConnectionFactory = mainAppDbConnectionFactory;
        }

        /// <summary>
        /// Returns the highest stored article id to use as a sync watermark; 0 for an empty
        /// table. Errors reach the caller, so a failed read never restarts the sync from the
        /// beginning.
        /// </summary>
        public async Task<int> GetMaxArticleIdAsync(CancellationToken ct = default)
        {
            try
            {
                using var connection = _mainAppDbConnectionFactory.Create();

                return await connection.ExecuteScalarAsync<int>(
                    new CommandDefinition(
                        "SELECT ISNULL(MAX(ArticleId), 0) FROM LocalArticles",
                        cancellationToken: ct)).ConfigureAwait(false);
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
        /// Appends articles to LocalArticles; it does not update or remove existing rows, so
        /// resending ids already present may duplicate or fail depending on the table's keys.
        /// </summary>
        public async Task BulkInsertArticlesAsync(IEnumerable<POSSystemArticles> articles, CancellationToken ct = default)
        {
            // Null or empty input is a no-op and opens no connection.
            if (articles == null) return;

            // Materialises once so the source is enumerated a single time.
            var articlesList = articles as IList<POSSystemArticles> ?? articles.ToList();
            if (articlesList.Count == 0) return;

            try
            {
                // Create DataTable matching LocalArticles schema
                DataTable articlesTable = new DataTable();
                articlesTable.Columns.Add("ArticleId", typeof(int));
                articlesTable.Columns.Add("ArticleName", typeof(string));
                articlesTable.Columns.Add("Price1", typeof(decimal));
                articlesTable.Columns.Add("LastSyncTime", typeof(DateTime));

                // One timestamp for the whole batch, in local time, so all rows of a sync share
                // the same LastSyncTime.
                var syncTime = DateTime.Now;

                foreach (var article in articlesList)
                {
                    // Values are added positionally and must follow the column order declared
                    // above.
                    articlesTable.Rows.Add(
                        article.ArtikalId,
                        article.NazivArtikla,
                        article.Cena1,
                        syncTime
                    );
                }

                // SqlBulkCopy requires a concrete SqlConnection.
                await using var connection = (SqlConnection)_mainAppDbConnectionFactory.Create();
                // The connection is opened explicitly so SqlBulkCopy uses it rather than managing
                // its own.
                await connection.OpenAsync(ct).ConfigureAwait(false);

                // TableLock takes a bulk-update lock for the copy; rows are sent in batches of
                // 5000 with a 60-second timeout for the whole operation.
                using var bulk = new SqlBulkCopy(connection, SqlBulkCopyOptions.TableLock, null)
                {
                    DestinationTableName = "dbo.LocalArticles",
                    BatchSize = 5000,
                    BulkCopyTimeout = 60
                };

                // Mappings by name keep the copy correct even if the destination column order
                // differs.
                bulk.ColumnMappings.Add("ArticleId", "ArticleId");
                bulk.ColumnMappings.Add("ArticleName", "ArticleName");
                bulk.ColumnMappings.Add("Price1", "Price1");
                bulk.ColumnMappings.Add("LastSyncTime", "LastSyncTime");

                await bulk.WriteToServerAsync(articlesTable, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation and any other failure propagate, so callers can tell a failed copy
                // from a successful one.
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
