/*
 * Manages a device-bound license. It builds a device fingerprint, posts the key and fingerprint as
 * JSON to the activate and verify endpoints, and keeps the last good server answer in an
 * AES-encrypted file under the user's application data folder. CheckOnStartupAsync ties these
 * together: it loads the cached file and verifies online. It then refreshes the cache, deletes it
 * on a server rejection, or falls back to the cached data when the request throws. Offline use is
 * allowed within the grace window since the last successful verification. Server replies and cache
 * contents are carried as plain string fields in LicenseResult and LicenseCache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace JaldaRo.Services
{
    public static partial class LicenseService
    {
        // ── CONFIG ────────────────────────────────────────────────
        const string ApiBase       = "https://license.example/license-api";
        const int    OfflineGraceHours = 48; // allow offline for 48 hours

        // AES key for local encrypted license file (derived from a fixed passphrase)
        static readonly byte[] AesKey = SHA256.HashData(Encoding.UTF8.GetBytes("REPLACE_WITH_LICENSE_CACHE_PASSPHRASE"));

        /// <summary>
        /// One client serves every request; a call that exceeds the ten-second timeout throws,
        /// which VerifyAsync reports as offline and ActivateAsync as a connection failure.
        /// </summary>
        static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// Recomputed on each access; SaveCache creates the parent folder before writing, while
        /// LoadCache and ClearCache first check that the file exists.
        /// </summary>
        static string CachePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "JaldaRo", "lic.dat");

        // ── DEVICE ID ─────────────────────────────────────────────
        public static string GetDeviceId()
        {
            // Hash of MAC, CPU and disk serial; fall back to MachineName+UserName hash
            try
            {
                // Any exception from these three helpers drops to the catch block, where the ID
                // depends only on machine and user name and so differs from the hardware-based
                // one.
                var mac = GetMac();
                var cpu = GetCpuId();
                var disk = GetDiskSerial();
                var raw = $"BRARINOR|{mac}|{cpu}|{disk}";
                // The fixed prefix and pipe separators are part of the hashed input, so changing
                // them changes every device ID and breaks the match with IDs already sent in
                // activation or stored in the cache.
                return ToHex32(SHA256.HashData(Encoding.UTF8.GetBytes(raw)));
            }
            catch
            {
                var raw = "BRARINOR|" + Environment.MachineName + "|" + Environment.UserName;
                return ToHex32(SHA256.HashData(Encoding.UTF8.GetBytes(raw)));
            }
        }

        /// <summary>
        /// SHA-256 gives 32 bytes, which is 64 hex characters; only the first 32 lowercase
        /// characters, covering the first 16 bytes, are kept.
        /// </summary>
        static string ToHex32(byte[] hash) =>
            Convert.ToHexString(hash).ToLower()[..32];

        /// <summary>
        /// Picks the first interface by name among those that are up and not loopback and returns
        /// its address as hex digits, or NOMAC when none qualifies; the pick can change as
        /// interfaces come up or go down.
        /// </summary>
        static string GetMac() =>
            System.Net.NetworkInformation.NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                         && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                .OrderBy(n => n.Name) // stable order
                .FirstOrDefault()?
                .GetPhysicalAddress().ToString() ?? "NOMAC";

        // ── ACTIVATE ─────────────────────────────────────────────
        public static async Task<LicenseResult> ActivateAsync(string licenseKey, string deviceId)
        {
            // Any exception, whether a timeout, a network failure or a null key, becomes a failed
            // result whose message carries the exception text.
            try
            {
                // The key is upper-cased and trimmed, so " abcd-1234 " is sent as "ABCD-1234";
                // VerifyAsync normalizes the same way.
                var payload = JsonSerializer.Serialize(new
                {
                    license_key = licenseKey.ToUpper().Trim(),
                    device_id   = deviceId,
                    device_name = Environment.MachineName,
                });

                var resp = await _http.PostAsync(
                    $"{ApiBase}/activate.php",
                    new StringContent(payload, Encoding.UTF8, "application/json"));

                // The body is parsed whatever the HTTP status; a reply that is not JSON ends as
                // "Invalid server response.".
                var body = await resp.Content.ReadAsStringAsync();
                return Parse(body);
            }
            catch (Exception ex)
            {
                return new LicenseResult { Success = false, Message = "Cannot connect to server: " + ex.Message };
            }
        }

        // ── VERIFY ───────────────────────────────────────────────
        public static async Task<LicenseResult> VerifyAsync(string licenseKey, string deviceId)
        {
            // Only a thrown exception yields the "offline" result; a reachable server that answers
            // with failure goes through Parse, as in ActivateAsync.
            try
            {
                var payload = JsonSerializer.Serialize(new
                {
                    license_key = licenseKey.ToUpper().Trim(),
                    device_id   = deviceId,
                });

                var resp = await _http.PostAsync(
                    $"{ApiBase}/verify.php",
                    new StringContent(payload, Encoding.UTF8, "application/json"));

                var body = await resp.Content.ReadAsStringAsync();
                return Parse(body);
            }
            catch
            {
                // Offline — use cache
                return new LicenseResult { Success = false, Message = "offline" };
            }
        }

        /// <summary>
        /// Missing fields fall back to false or an empty string. A field of the wrong JSON type
        /// makes GetBoolean or GetString throw, and so does a root that is not an object, so the
        /// whole reply is treated as invalid rather than partly read.
        /// </summary>
        static LicenseResult Parse(string json)
        {
            try
            {
                using var doc  = JsonDocument.Parse(json);
                var root = doc.RootElement;
                bool ok  = root.TryGetProperty("success", out var s) && s.GetBoolean();
                string msg  = root.TryGetProperty("message",    out var m) ? m.GetString() ?? "" : "";
                string exp  = root.TryGetProperty("expires_at", out var e) ? e.GetString() ?? "" : "";
                string plan = root.TryGetProperty("plan_type",  out var p) ? p.GetString() ?? "" : "";
                return new LicenseResult { Success = ok, Message = msg, ExpiresAt = exp, PlanType = plan };
            }
            catch
            {
                return new LicenseResult { Success = false, Message = "Invalid server response." };
            }
        }

        // ── STARTUP CHECK ─────────────────────────────────────────
        // Returns (isValid, statusMessage, cache)
        public static async Task<(bool ok, string message, LicenseCache? cache)> CheckOnStartupAsync()
        {
            // LoadCache returns the cache object even when it reports the license as expired, so
            // an expired local copy still gets the online check below; an absent, undecryptable or
            // unreadable file yields null.
            var (cacheOk, cacheMsg, cache) = LoadCache();

            if (cache == null)
                return (false, "No license found. Please activate.", null);

            // Try online verify
            var result = await VerifyAsync(cache.LicenseKey, cache.DeviceId);

            // Offline is recognized by exact message text, the value VerifyAsync sets in its catch
            // block.
            if (result.Message == "offline")
            {
                // Offline — check grace period
                if (!cacheOk)
                    return (false, cacheMsg, cache);

                // SaveCache writes the stamp in round-trip format, so RoundtripKind reads it back
                // as UTC; an unparsable stamp becomes MinValue, which always exceeds the window. A
                // check 30 hours ago passes and 49 hours ago fails; exactly 48 still passes
                // because the test is strictly greater.
                var lastVerified = DateTime.TryParse(cache.LastVerified, null, DateTimeStyles.RoundtripKind, out var lv) ? lv : DateTime.MinValue;
                var offlineHours = (DateTime.UtcNow - lastVerified).TotalHours;
                if (offlineHours > OfflineGraceHours)
                    return (false, $"No internet for {OfflineGraceHours}h. Please connect to verify license.", cache);

                return (true, $"Offline mode — verified from cache (expires {FormatDate(cache.ExpiresAt)})", cache);
            }

            // The cache is deleted, so the next start reports that no license is found until the
            // key is activated again.
            if (!result.Success)
            {
                // License revoked/expired server-side
                ClearCache();
                return (false, result.Message, null);
            }

            // Online valid — update cache
            SaveCache(cache.LicenseKey, cache.DeviceId, result);
            // SaveCache stamped a new LastVerified, restarting the offline window; the tuple still
            // returns the cache object loaded earlier, not the refreshed data.
            return (true, "Licensed — " + FormatDate(result.ExpiresAt), cache);
        }

        public static string FormatDate(string iso)
        {
            if (string.IsNullOrWhiteSpace(iso)) return "";
            // Text that DateTime cannot parse with the current culture is returned unchanged;
            // otherwise it shows as two-digit day, abbreviated month name and four-digit year.
            return DateTime.TryParse(iso, out var dt) ? dt.ToString("dd MMM yyyy") : iso;
        }

        // ── CACHE ─────────────────────────────────────────────────
        public static void SaveCache(string licenseKey, string deviceId, LicenseResult result)
        {
            // All errors are swallowed, so a failed write leaves any earlier file in place and the
            // caller cannot tell that the save failed.
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(CachePath)!);
                var cache = new LicenseCache
                {
                    LicenseKey   = licenseKey,
                    DeviceId     = deviceId,
                    ExpiresAt    = result.ExpiresAt,
                    PlanType     = result.PlanType,
                    LastVerified = DateTime.UtcNow.ToString("o")
                };
                // LicenseCache property names become the JSON keys, so renaming one makes
                // LoadCache read that field as its empty default from files already written.
                var json  = JsonSerializer.Serialize(cache);
                var enc   = Encrypt(Encoding.UTF8.GetBytes(json));
                File.WriteAllBytes(CachePath, enc);
            }
            catch { }
        }

        public static (bool ok, string msg, LicenseCache? data) LoadCache()
        {
            try
            {
                if (!File.Exists(CachePath)) return (false, "No license found.", null);
                var enc  = File.ReadAllBytes(CachePath);
                var dec  = Decrypt(enc);
                // Decrypt returns null on a decryption error, such as a file shorter than the IV.
                if (dec == null) return (false, "License file corrupted.", null);
                var cache = JsonSerializer.Deserialize<LicenseCache>(Encoding.UTF8.GetString(dec));
                if (cache == null) return (false, "License file invalid.", null);

                // An ExpiresAt that does not parse counts as not expired. An expired license still
                // returns the cache with ok false, so the caller keeps the key for
                // re-verification.
                if (DateTime.TryParse(cache.ExpiresAt, out var exp) && DateTime.UtcNow > exp)
                    return (false, "License expired on " + FormatDate(cache.ExpiresAt) + ". Please renew.", cache);

                return (true, "OK", cache);
            }
            catch { return (false, "License file corrupted.", null); }
        }

        public static void ClearCache()
        {
            // A failed delete is ignored, and the file may then be loaded again on the next start.
            try { if (File.Exists(CachePath)) File.Delete(CachePath); } catch { }
        }

        // ── AES ENCRYPTION ────────────────────────────────────────
        static byte[] Encrypt(byte[] data)
        {
            // The output is a random 16-byte IV followed by the ciphertext, the layout Decrypt
            // expects. AesKey is 32 bytes, so this is AES-256 with the default CBC mode and PKCS7
            // padding.
            using var aes = Aes.Create();
            aes.Key = AesKey;
            aes.GenerateIV();
            using var ms = new MemoryStream();
            ms.Write(aes.IV, 0, 16);
            // The CryptoStream must be disposed before ms.ToArray so the final padded block is
            // flushed; reading ms inside this block would lose the tail.
            using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                cs.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }

        static byte[]? Decrypt(byte[] data)
        {
            try
            {
                using var aes = Aes.Create();
                aes.Key = AesKey;
                // The first 16 bytes are the IV written by Encrypt; data shorter than 16 bytes
                // throws here and is returned as null.
                aes.IV  = data[..16];
                using var ms = new MemoryStream(data, 16, data.Length - 16);
                using var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read);
                using var out2 = new MemoryStream();
                cs.CopyTo(out2);
                return out2.ToArray();
            }
            catch { return null; }
        }
    }

    /// <summary>
    /// Values stay as the server's strings, with empty-string defaults so callers need no null
    /// checks; ExpiresAt is parsed only when shown or compared.
    /// </summary>
    public class LicenseResult
    {
        public bool   Success   { get; set; }
        public string Message   { get; set; } = "";
        public string ExpiresAt { get; set; } = "";
        public string PlanType  { get; set; } = "";
    }

    /// <summary>
    /// Serialized as JSON into the encrypted cache file; LastVerified holds the round-trip UTC
    /// stamp written by SaveCache.
    /// </summary>
    public class LicenseCache
    {
        public string LicenseKey   { get; set; } = "";
        public string DeviceId     { get; set; } = "";
        public string ExpiresAt    { get; set; } = "";
        public string PlanType     { get; set; } = "";
        public string LastVerified { get; set; } = "";
    }
}
