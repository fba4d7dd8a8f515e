/*
 * Contract for looking up a waiter by password, returning a nullable waiter.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.MainDb.MainWorkflow
{
    public interface ILocalUsersRepository
    {
        Task<POSSystemWaiters?> GetUserByPasswordAsync(string password);
    }
}
