/*
 * Contract for switching the culture by code and reading the current one.
 */
namespace PregledArtikala.Application.Interfaces.LocalisationService
{
    public interface ILocalizationService
    {
        void SetLanguage(string cultureCode);

        string CurrentCulture { get; }
    }
}
