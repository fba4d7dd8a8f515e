/*
 * Contract for reading orders from the POS system database, given the last order id the caller
 * already holds.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.PosSystemDb
{
    public interface IPOSSystemOrderRepository
    {
        Task<IEnumerable<POSSystemOrder>> GetPOSSystemOrdersAsync(int lastOrderId, CancellationToken ct);
    }
}
