/*
 * Contract returning article summaries from the main database as a read-only list.
 */
using PregledArtikala.Entity.DTO;

namespace PregledArtikala.Application.Repositories.MainDb
{
    public interface ILocalArticlesQueriesRepository
    {
        Task<IReadOnlyList<ArticleSummaryDTO>> GetAllArticlesAsync(CancellationToken ct);
    }
}
