using System.Security.Cryptography;
using System.Text;
using PregledArtikala.Application.Services.Licensing;

namespace PregledArtikala.Host.Services
{
    /// <summary>
    /// SHA-256 (hex) of this machine's identifiers, so it is the same on every run.
    /// </summary>
    public class HardwareFingerprintService : IHardwareFingerprintService
    {
        public string GetFingerprint()
        {
            const string machineIdFile = "/etc/machine-id";
            var machineId = File.Exists(machineIdFile) ? File.ReadAllText(machineIdFile).Trim() : string.Empty;
            var identifiers = string.Join("|", Environment.MachineName, machineId, Environment.ProcessorCount,
                Environment.OSVersion.Platform, Environment.Is64BitOperatingSystem);
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(identifiers)));
        }
    }
}
