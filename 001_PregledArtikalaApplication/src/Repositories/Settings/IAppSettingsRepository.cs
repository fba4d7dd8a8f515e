/*
 * Declares asynchronous loading and saving of application settings as one SettingsDTO.
 */
using PregledArtikala.Entity.DTO;

namespace PregledArtikala.Application.Repositories.Settings
{
    public interface IAppSettingsRepository
    {
        Task<SettingsDTO> GetAsync();

        Task SaveAsync(SettingsDTO settings);
    }
}
