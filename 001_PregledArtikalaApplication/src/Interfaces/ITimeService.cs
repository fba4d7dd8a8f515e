/*
 * Contract that returns the current UTC time through an asynchronous call.
 */
namespace PregledArtikala.Application.Interfaces
{
    public interface ITimeService
    {
        Task<DateTime> GetUtcNow();
    }
}
