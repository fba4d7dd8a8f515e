/*
 * Holds one licence's binding data (HardwareId, LocationName, PIB), expiry and revocation state,
 * timestamps for server checks and app runs, trial flags and a Status and Message pair.
 */
using System;

namespace PregledArtikala.Entity.Models.LicenceModels;

public class LicenseInfo
{
    public string HardwareId { get; set; } = string.Empty;
    public string LocationName { get; set; } = string.Empty;
    public string PIB { get; set; } = string.Empty;
    public DateTime ExpiryDate { get; set; }
    public bool IsRevoked { get; set; }
    public DateTime LastServerCheckUtc { get; set; }
    public DateTime LastAppRunUtc { get; set; } = DateTime.MinValue;
    public int MaxOfflineDays { get; set; } = 10;
    public bool IsTrial { get; set; }
    public bool TrialUsed { get; set; }
    /// <summary>
    /// Recomputed on every read: false once revoked or when ExpiryDate is not after the current UTC
    /// time, and DateTime comparison ignores ExpiryDate's Kind.
    /// </summary>
    public bool IsValid
        => !IsRevoked && ExpiryDate > DateTime.UtcNow;
    public string Status { get; set; }
    public string Message { get; set; }
}
