namespace PregledArtikala.Application.Interfaces.Initialization
{
    public interface IMainDbInitializer
    {
        /// <summary>
        /// Ensures the DB specified by connectionString exists and has the latest schema.
        /// Prefers attaching mdf files from dbFilesFolder (must contain .mdf and .ldf), else creates the database.
        /// </summary>
        Task EnsureCreatedOrAttachedAsync(string? connectionStringOverride, string dbFilesFolder, CancellationToken ct = default);
    }
}
