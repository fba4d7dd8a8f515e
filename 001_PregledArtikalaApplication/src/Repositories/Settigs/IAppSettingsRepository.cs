using PregledArtikala.Entity.DTO;

namespace PregledArtikala.Application.Repositories.Settigs
{
    public interface IAppSettingsRepository
    {
        Task<SettingsDTO> GetAsync();

        Task SaveAsync(SettingsDTO settings);
    }
}
