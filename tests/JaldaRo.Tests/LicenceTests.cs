/*
 * Exercises the trial and licence checks against an empty application-data folder. The first trial
 * check starts a three-day trial bound to the calling device, and startup refuses when no licence
 * exists. Activation fails without a reachable licence server, and a cached licence whose expiry
 * has passed is refused both directly and at startup.
 */
using JaldaRo.Services;

namespace JaldaRo.Tests;

/// <summary>The licence and trial checks stay in force: nothing here writes a file that passes one.</summary>
public class LicenceTests : TestPlace
{
    [Fact]
    public void TrialStartsOnFirstUseAndRefusesAnotherDevice()
    {
        string device = LicenseService.GetDeviceId();

        var first = TrialService.CheckTrial(device);
        // A second check from the same device returns the ongoing trial without a new welcome,
        // while any other device is refused.
        var again = TrialService.CheckTrial(device);
        var other = TrialService.CheckTrial("another-device");

        Assert.Equal((true, 3), (first.Active, first.DaysRemaining));
        Assert.StartsWith("Welcome!", first.Message);
        Assert.Equal((true, 3, "Trial active — 3 days remaining."), again);
        Assert.False(other.Active);
        Assert.Contains("another device", other.Message);
    }

    [Fact]
    public async Task NoLicenceFileIsUnlicensed()
    {
        var (ok, message, cache) = await LicenseService.CheckOnStartupAsync();

        Assert.False(ok);
        Assert.Equal("No license found. Please activate.", message);
        Assert.Null(cache);
    }

    [Fact]
    public async Task ActivationWithNoLicenceServerIsRefused()
    {
        var result = await LicenseService.ActivateAsync("ABCDE-FGHIJ-KLMNO-PQRST", LicenseService.GetDeviceId());

        Assert.False(result.Success);
        Assert.StartsWith("Cannot connect to server", result.Message);
        // The failed activation leaves nothing behind that startup accepts.
        Assert.False((await LicenseService.CheckOnStartupAsync()).ok);
    }

    [Fact]
    public async Task CacheWhoseExpiryHasPassedIsRefused()
    {
        string device = LicenseService.GetDeviceId();
        LicenseService.SaveCache("ABCDE-FGHIJ-KLMNO-PQRST", device, new LicenseResult { Success = true, ExpiresAt = "2020-01-31" });

        // Loading the cache and the startup check both report the same expiry message.
        var (cacheOk, cacheMessage, _) = LicenseService.LoadCache();
        var (ok, message, _) = await LicenseService.CheckOnStartupAsync();

        Assert.False(cacheOk);
        Assert.StartsWith("License expired on 31 Jan 2020", cacheMessage);
        Assert.False(ok);
        Assert.Equal(cacheMessage, message);
    }
}
