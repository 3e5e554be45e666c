using System.Management;

namespace JaldaRo.Services
{
    public static partial class LicenseService
    {
        // ── HARDWARE IDS (WMI) ────────────────────────────────────
        // Both throw where WMI is missing; GetDeviceId then falls back to its machine/user hash.
        static string GetCpuId() => FirstWmiValue("Win32_Processor", "ProcessorId", "NOCPU");

        static string GetDiskSerial() => FirstWmiValue("Win32_DiskDrive", "SerialNumber", "NODISK");

        /// <summary>The property of the first WMI object of the class, trimmed; fallback when there is none.</summary>
        static string FirstWmiValue(string wmiClass, string property, string fallback)
        {
            using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}");
            foreach (var mo in searcher.Get())
                return mo[property]?.ToString()?.Trim() ?? fallback;
            return fallback;
        }
    }
}
