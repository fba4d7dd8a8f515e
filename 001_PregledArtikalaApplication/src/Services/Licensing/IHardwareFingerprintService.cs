/*
 * Contract that produces a string fingerprint of the machine's hardware.
 */
using System.Security.Cryptography;

namespace PregledArtikala.Application.Services.Licensing
{
    public interface IHardwareFingerprintService
    {
        string GetFingerprint();
    }
}
