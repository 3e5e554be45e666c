/*
 * Tests login, logout and password storage through AuthService and PermissionService. It reads the
 * Users and Permissions tables directly with DatabaseHelper to see what a login wrote. Each test
 * calls StartUp itself, then logs in either as the seeded admin or as a user it inserts.
 */
using JaldaRo.Helpers;
using JaldaRo.Services;
using Microsoft.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;

namespace JaldaRo.Tests;

public class AuthTests : TestPlace
{
    [Fact]
    public void AdminLogsInAndPermissionKeysAreSynced()
    {
        StartUp();
        DatabaseHelper.ExecuteNonQuery("INSERT INTO Categories (CategoryName) VALUES ('Burgers')");
        DatabaseHelper.ExecuteNonQuery("INSERT INTO Categories (CategoryName, ParentCategoryId) VALUES ('Zinger', 1)");

        Assert.True(AuthService.Login("admin", "admin123"));

        Assert.Equal("Admin", AuthService.CurrentUser!.Role);
        Assert.True(AuthService.IsAdmin);
        var keys = DatabaseHelper.ExecuteQuery("SELECT PermissionKey FROM Permissions")
            .AsEnumerable().Select(r => (string)r["PermissionKey"]).ToList();
        // Zinger has ParentCategoryId 1, so only the top category Burgers gains a menu_ key. The
        // count of 11 holds that key together with all the other keys the login wrote.
        Assert.Equal(11, keys.Count);
        Assert.Contains("can_give_discount", keys);
        Assert.Contains("can_view_admin", keys);
        Assert.Contains("menu_Burgers", keys);
        Assert.DoesNotContain("menu_Zinger", keys);
        Assert.True(PermissionService.Has("can_day_close"));
    }

    [Fact]
    public void WrongPasswordFailsAndLogoutClearsTheUser()
    {
        StartUp();
        Assert.False(AuthService.Login("admin", "wrong"));
        Assert.Null(AuthService.CurrentUser);

        Assert.True(AuthService.Login("admin", "admin123"));
        AuthService.Logout();
        Assert.Null(AuthService.CurrentUser);
        Assert.False(PermissionService.Has("can_print_bill"));
    }

    [Fact]
    public void PasswordsAreStoredSaltedAndAnUnsaltedHashLogsInOnceThenIsReplaced()
    {
        StartUp();
        var seeded = (string)DatabaseHelper.ExecuteScalar("SELECT PasswordHash FROM Users WHERE Username='admin'")!;
        Assert.StartsWith("PBKDF2$", seeded);
        // Two hashes of the same password differ, so each hash carries its own salt.
        Assert.NotEqual(AuthService.HashPassword("admin123"), AuthService.HashPassword("admin123"));

        // An unsalted SHA-256 hex digest is written straight into Users. The first right login
        // replaces it with a PBKDF2$ hash, and the login after that shows the new hash still
        // verifies.
        var unsalted = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("pass1234")));
        DatabaseHelper.ExecuteNonQuery("INSERT INTO Users (Username, PasswordHash, Role) VALUES ('ali', @h, 'Cashier')",
            new SqlParameter("@h", unsalted));
        Assert.False(AuthService.Login("ali", "wrong"));
        Assert.True(AuthService.Login("ali", "pass1234"));
        Assert.StartsWith("PBKDF2$", (string)DatabaseHelper.ExecuteScalar("SELECT PasswordHash FROM Users WHERE Username='ali'")!);
        Assert.True(AuthService.Login("ali", "pass1234"));
    }
}
