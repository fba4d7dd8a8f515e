/*
 * Looks for the POS system's server and database names in a fixed ProgramData folder. TryRead
 * reads the first .ini file found there and returns null when the folder, the file or either value
 * is absent or blank.
 */
using PregledArtikala.Application.Repositories.Settings;

namespace PregledArtikala.Data.Services.SettingsService;

public class PosSystemConfigReader : IPosSystemConfigReader
{
    private const string FolderPath =
        @"C:\ProgramData\PoslovniSoftware\eBar\";

    public (string Server, string Database)? TryRead()
    {
        if (!Directory.Exists(FolderPath))
            return null;

        var iniFile = Directory
            .GetFiles(FolderPath, "*.ini")
            .FirstOrDefault();

        if (iniFile == null)
            return null;

        var lines = File.ReadAllLines(iniFile);

        string? server = null;
        string? database = null;

        foreach (var line in lines)
        {
            // Keys are matched case-insensitively, and a later matching line overrides an earlier
            // one. Only the text between the first and second = is kept, so SQLServer=a=b yields
            // a.
            if (line.StartsWith("SQLServer=", StringComparison.OrdinalIgnoreCase))
                server = line.Split('=')[1];

            if (line.StartsWith("Baza=", StringComparison.OrdinalIgnoreCase))
                database = line.Split('=')[1];
        }

        if (string.IsNullOrWhiteSpace(server) ||
            string.IsNullOrWhiteSpace(database))
            return null;

        return (server, database);
    }
}
