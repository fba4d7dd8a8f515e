/*
 * Lists the licence states, and None is first, so it is the enum's default value.
 */
namespace PregledArtikala.Entity.Models.LicenceModels;

public enum LicenseState
{
    None,
    TrialValid,
    TrialExpired,
    RegisteredValid,
    Expired,
    Revoked,
    Corrupted,
    PendingApproval,
    Rejected
}
