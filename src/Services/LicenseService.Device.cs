using System.Management;

namespace JaldaRo.Services
{
    public static partial class LicenseService
    {
        // ── HARDWARE IDS (WMI) ────────────────────────────────────
        // Both throw where WMI is missing; GetDeviceId then falls back to its machine/user hash.
        static string GetCpuId()
        {
            using var searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
            foreach (var mo in searcher.Get())
                return mo["ProcessorId"]?.ToString()?.Trim() ?? "NOCPU";
            return "NOCPU";
        }

        static string GetDiskSerial()
        {
            using var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive");
            foreach (var mo in searcher.Get())
                return mo["SerialNumber"]?.ToString()?.Trim() ?? "NODISK";
            return "NODISK";
        }
    }
}
