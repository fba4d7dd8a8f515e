/*
 * Immutable positional record pairing a TangoKey with HardwareId, LocationName, PIB and
 * IsMainServer.
 */
namespace PregledArtikala.Entity.Models.LicenceModels;

public record ActivateKeyRequest(
    string TangoKey,
    string HardwareId,
    string LocationName,
    string PIB,
    bool IsMainServer
    );
