/*
 * Checks whether the Settings table has any rows and inserts a single default row with a given
 * printer name. Each method uses its own short-lived connection.
 */
using System;
using System.Threading.Tasks;
using Dapper;
using System.Data;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.MainDb;

namespace PregledArtikala.Data.Repositories.MainDb;

public class LocalSettingsRepository:ILocalSettingsRepository
{
    private readonly IMainAppDbConnectionFactory _connFactory;

    public LocalSettingsRepository(IMainAppDbConnectionFactory factory)
    {
        _connFactory = factory;
    }
    
    public async Task<bool> IsSettingsEmptyAsync()
    {
        using IDbConnection conn = _connFactory.Create();
        
        // COUNT(*) yields 0, not NULL, on an empty table, so the int result always has a value.
        int count = await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Settings");
            
        return count == 0;
    }

    /// <summary>
    /// Writes one row with the caller's printer, an 80 mm paper width and fixed texts. It does not
    /// check for existing rows, so each call adds another.
    /// </summary>
    public async Task InitializeSettingsAsync(string printerName)
    {
        using IDbConnection conn = _connFactory.Create();
        // Upotrebi Dapper da ubaciš osnovne postavke koje su preduslov za rad
        string query = "INSERT INTO Settings (PrinterName, PaperWidthMm, FooterText, HeaderText) VALUES (@printerName, 80, 'Thank you', 'TABLE CHARGE')";
            
        await conn.ExecuteAsync(query, new { printerName });
    }
}
