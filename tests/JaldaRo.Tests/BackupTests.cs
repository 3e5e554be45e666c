/*
 * Tests DatabaseHelper's backup: the folder and file name it writes, and the time
 * GetLastBackupTime reads back for a folder with a backup, an empty folder and a missing one. It
 * also checks that the backup file opens as a database holding the seeded admin.
 */
using JaldaRo.Helpers;

namespace JaldaRo.Tests;

public class BackupTests : TestPlace
{
    [Fact]
    public void BackupFileAppearsHoldsTheDataAndGivesTheLastBackupTime()
    {
        StartUp();
        string folder = Path.Combine(Root, "backups");

        string file = DatabaseHelper.BackupDatabase(folder);

        Assert.Equal(folder, Path.GetDirectoryName(file));
        Assert.Matches(@"^BrariNorDB_Backup_\d{8}_\d{6}\.bak$", Path.GetFileName(file));
        var last = DatabaseHelper.GetLastBackupTime(folder);
        Assert.NotNull(last);
        Assert.InRange(last!.Value, DateTime.Now.AddMinutes(-1), DateTime.Now.AddSeconds(1));

        // The backup opened as a database of its own holds the seeded admin.
        File.Copy(file, Path.Combine(Root, "sql", "Restored.db"));
        try
        {
            DatabaseHelper.SetConnectionString("localhost\\SQLEXPRESS", "Restored", windowsAuth: true);
            Assert.Equal("Admin", DatabaseHelper.ExecuteScalar("SELECT Role FROM Users WHERE Username='admin'"));
        }
        finally { DatabaseHelper.SetConnectionString("localhost\\SQLEXPRESS", "BrariNorDB", windowsAuth: true); }
    }

    [Fact]
    public void NoLastBackupTimeForAnEmptyOrMissingFolder()
    {
        string empty = Directory.CreateDirectory(Path.Combine(Root, "empty")).FullName;

        Assert.Null(DatabaseHelper.GetLastBackupTime(empty));
        Assert.Null(DatabaseHelper.GetLastBackupTime(Path.Combine(Root, "missing")));
    }
}
