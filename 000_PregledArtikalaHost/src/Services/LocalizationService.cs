using System.Globalization;
using PregledArtikala.Application.Interfaces.LocalisationService;

namespace PregledArtikala.Host.Services
{
    public class LocalizationService : ILocalizationService
    {
        public string CurrentCulture => CultureInfo.CurrentUICulture.Name;

        /// <summary>
        /// Switches the culture and UI culture of this thread and of threads started later.
        /// </summary>
        public void SetLanguage(string cultureCode)
        {
            var culture = CultureInfo.GetCultureInfo(cultureCode);
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}
