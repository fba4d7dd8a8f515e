/*
 * Contract that tries to read the POS server and database names; the pair as a whole, or either
 * part, may be null.
 */
namespace PregledArtikala.Application.Repositories.Settings
{
    public interface IPosSystemConfigReader
    {
        (string? Server, string? Database)? TryRead();
    }
}
