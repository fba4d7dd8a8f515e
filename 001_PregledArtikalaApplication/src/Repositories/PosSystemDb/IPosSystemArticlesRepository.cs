/*
 * Contract for reading articles from the POS system database, given the last article id the caller
 * already holds.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.PosSystemDb
{
    public interface IPosSystemArticlesRepository
    {
        Task<IEnumerable<POSSystemArticles>> GetPOSSystemArticlesAsync(int lastArticleId, CancellationToken ct);
    }
}
