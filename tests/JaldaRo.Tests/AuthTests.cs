using JaldaRo.Helpers;
using JaldaRo.Services;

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
}
