/*
 * Produces a per-machine identifier as a lowercase hex SHA-256 digest. It hashes the registry
 * MachineGuid when that value can be read and is non-blank, and otherwise hashes the machine name
 * joined with the OS version string.
 */
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text;

namespace Telvotia.App.Services;

public sealed class HardwareFingerprintService
{
    public string GetHardwareIdHash()
    {
        var rawIdentifier = GetRawHardwareId();
        var bytes = Encoding.UTF8.GetBytes(rawIdentifier);
        return Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
    }

    private static string GetRawHardwareId()
    {
        try
        {
            using var cryptographyKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            if (cryptographyKey?.GetValue("MachineGuid") is string machineGuid && !string.IsNullOrWhiteSpace(machineGuid))
            {
                return machineGuid.Trim();
            }
        }
        catch
        {
            // Registry may be unavailable under restricted permissions.
        }

        // This fallback changes when the machine is renamed or the OS version string changes, so
        // it is less stable than the MachineGuid path.
        return Environment.MachineName + "|" + Environment.OSVersion.VersionString;
    }
}
