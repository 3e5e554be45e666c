using JaldaRo.Helpers;
using JaldaRo.Services;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace JaldaRo.Tests;

/// <summary>
/// Each test starts on a fresh database folder for the SQL Server stand-in and a fresh
/// application-data folder (where TrialService and LicenseService keep their files).
/// </summary>
public abstract class TestPlace : IDisposable
{
    protected readonly string Root = Path.Combine(Path.GetTempPath(), "jaldaro-tests", Guid.NewGuid().ToString("N"));

    protected TestPlace()
    {
        Environment.SetEnvironmentVariable("SQLCLIENT_STUB_DIR", Path.Combine(Root, "sql"));
        // ApplicationData on Linux; GetFolderPath gives it only once the folder exists.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "appdata")).FullName);
        AuthService.Logout();
    }

    /// <summary>The start-up steps of App.OnStartup that make the database.</summary>
    protected static void StartUp()
    {
        DatabaseHelper.EnsureDatabase();
        DatabaseSetup.EnsureTables();
    }

    /// <summary>Start-up, then LoginWindow's log-in as the seeded admin.</summary>
    protected static void StartAndLogIn()
    {
        StartUp();
        Assert.True(AuthService.Login("admin", "admin123"));
    }

    public void Dispose()
    {
        AuthService.Logout();
        try { Directory.Delete(Root, recursive: true); } catch (IOException) { }
    }
}
