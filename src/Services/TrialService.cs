/*
 * Tracks a fixed-length trial per user profile by keeping an AES-encrypted JSON record of the
 * device id and UTC start time in the roaming application-data folder. CheckTrial loads the record
 * and starts one when none can be read. Otherwise it compares the stored device id and counts
 * whole elapsed days against TrialDays. Encrypt and Decrypt share the static key and a layout of a
 * 16-byte IV followed by ciphertext, so a file written by one is read back by the other.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JaldaRo.Services;

namespace JaldaRo.Services
{
    public static class TrialService
    {
        /// <summary>
        /// Trial length in whole days; elapsed time is truncated before it is subtracted.
        /// </summary>
        private const int TrialDays = 3;

        // Key: SHA256 of the trial passphrase
        private static readonly byte[] AesKey =
            SHA256.HashData(Encoding.UTF8.GetBytes("TRIAL_KEY_PLACEHOLDER"));

        /// <summary>
        /// Per-user roaming AppData path, recomputed on each access.
        /// </summary>
        private static string TrialPath =>
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "JaldaRo", "trial.dat");

        /// <summary>
        /// Returns (isActive, daysRemaining, message).
        /// Call on every app launch.
        /// </summary>
        public static (bool Active, int DaysRemaining, string Message) CheckTrial(string deviceId)
        {
            // Null covers a missing file as well as one that cannot be read, decrypted or parsed.
            var data = LoadTrial();

            if (data == null)
            {
                // First time — start trial
                StartTrial(deviceId);
                return (true, TrialDays, $"Welcome! Your {TrialDays}-day free trial has started.");
            }

            // Check device ID matches
            if (data.DeviceId != deviceId)
                return (false, 0, "Free trial has already been used on another device. Please purchase a license.");

            // Check expiry
            if (!DateTime.TryParse(data.StartDate, null, DateTimeStyles.RoundtripKind, out var start))
                return (false, 0, "Trial data corrupted. Please purchase a license.");

            // Truncation example: 2.9 days elapsed gives 2 and leaves 1 day, and from 3.0 days on
            // the remainder is 0 or less, so the trial has expired. start keeps UTC kind from the
            // "o" round-trip format, so subtracting it from UtcNow is consistent.
            int elapsedDays   = (int)(DateTime.UtcNow - start).TotalDays;
            int remainingDays = TrialDays - elapsedDays;

            if (remainingDays <= 0)
                return (false, 0, $"Your {TrialDays}-day free trial has expired. Please purchase a license to continue.");

            // Uses singular "day" only when exactly one remains.
            return (true, remainingDays, $"Trial active — {remainingDays} day{(remainingDays == 1 ? "" : "s")} remaining.");
        }

        /// <summary>
        /// Creates the folder if needed and writes the encrypted record with the current UTC time
        /// in "o" format, replacing any existing file. Exceptions are caught here.
        /// </summary>
        private static void StartTrial(string deviceId)
        {
            try
            {
                var dir = Path.GetDirectoryName(TrialPath)!;
                Directory.CreateDirectory(dir);

                var data = new TrialData
                {
                    DeviceId  = deviceId,
                    StartDate = DateTime.UtcNow.ToString("o"),
                };
                var json    = JsonSerializer.Serialize(data);
                var encoded = Encrypt(Encoding.UTF8.GetBytes(json));
                File.WriteAllBytes(TrialPath, encoded);
            }
            catch { }
        }

        private static TrialData? LoadTrial()
        {
            try
            {
                if (!File.Exists(TrialPath)) return null;
                var encoded = File.ReadAllBytes(TrialPath);
                var decoded = Decrypt(encoded);
                if (decoded == null) return null;
                var json = Encoding.UTF8.GetString(decoded);
                return JsonSerializer.Deserialize<TrialData>(json);
            }
            catch { return null; }
        }

        /// <summary>
        /// Aes.Create defaults to CBC with PKCS7 padding. A fresh random IV is written first, then
        /// the ciphertext.
        /// </summary>
        private static byte[] Encrypt(byte[] data)
        {
            using var aes  = Aes.Create();
            aes.Key        = AesKey;
            aes.GenerateIV();
            using var ms   = new MemoryStream();
            ms.Write(aes.IV, 0, 16);
            // This inner using closes the CryptoStream before ToArray, which flushes the final
            // padded block; reading ms earlier would miss it.
            using (var enc = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                enc.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// Returns null instead of throwing, for example on input shorter than 16 bytes or a
        /// padding failure from bytes not written with this key.
        /// </summary>
        private static byte[]? Decrypt(byte[] data)
        {
            try
            {
                using var aes  = Aes.Create();
                aes.Key        = AesKey;
                aes.IV         = data[..16];
                using var ms   = new MemoryStream(data, 16, data.Length - 16);
                using var dec  = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read);
                using var good = new MemoryStream();
                dec.CopyTo(good);
                return good.ToArray();
            }
            catch { return null; }
        }
    }

    /// <summary>
    /// JSON shape of the trial record. StartDate stays a string and is parsed with RoundtripKind in
    /// CheckTrial.
    /// </summary>
    public class TrialData
    {
        public string DeviceId  { get; set; } = "";
        public string StartDate { get; set; } = "";
    }
}
