/*
 * Contract for the main database's article copy: it reports the highest article id stored and
 * bulk-inserts POS system articles.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.MainDb
{
    public interface ILocalArticlesRepository
    {
        Task<int> GetMaxArticleIdAsync(CancellationToken ct = default);

        Task BulkInsertArticlesAsync(IEnumerable<POSSystemArticles> articles, CancellationToken ct = default);
    }
}
