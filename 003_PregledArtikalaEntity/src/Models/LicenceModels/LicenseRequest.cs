/*
 * Immutable record of HardwareId, LocationName and PIB, where a nullable IsMainServer may be left
 * unset.
 */
namespace PregledArtikala.Entity.Models.LicenceModels;

public record LicenseRequest(string HardwareId, string LocationName, string PIB, bool? IsMainServer);
