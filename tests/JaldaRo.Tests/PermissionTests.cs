/*
 * Logs in as a non-admin user created directly in the database and checks permission lookups.
 * Granted keys pass, while keys stored as not allowed or absent fail. The menu_ keys control
 * category access, and logging out clears everything.
 */
using System.Security.Cryptography;
using System.Text;
using JaldaRo.Helpers;
using JaldaRo.Services;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Tests;

public class PermissionTests : TestPlace
{
    [Fact]
    public void NonAdminHasOnlyTheGrantedKeysUntilLoggedOut()
    {
        StartUp();
        Seed.Category("Burgers");
        Seed.Category("Drinks");
        // As AdminWindow adds a user and saves the ticked permissions.
        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("1234")));
        DatabaseHelper.ExecuteNonQuery("INSERT INTO Users (Username,PasswordHash,Role) VALUES (@u,@p,@r)",
            new SqlParameter("@u", "sana"), new SqlParameter("@p", hash), new SqlParameter("@r", "Cashier"));
        foreach (var key in new[] { "can_print_bill", "menu_Burgers" })
            DatabaseHelper.ExecuteNonQuery("INSERT INTO UserPermissions (UserId,PermissionKey,IsAllowed) VALUES (2,@pk,1)",
                new SqlParameter("@pk", key));
        DatabaseHelper.ExecuteNonQuery("INSERT INTO UserPermissions (UserId,PermissionKey,IsAllowed) VALUES (2,'can_view_admin',0)");

        Assert.True(AuthService.Login("sana", "1234"));

        Assert.False(AuthService.IsAdmin);
        Assert.True(PermissionService.Has("can_print_bill"));
        Assert.False(PermissionService.Has("can_view_admin"));
        Assert.False(PermissionService.Has("can_give_discount"));
        // HasAny passes when any one of the keys is granted.
        Assert.True(PermissionService.HasAny("can_day_close", "can_print_bill"));
        // Category access follows the menu_ key for that category name.
        Assert.True(PermissionService.HasCategoryAccess("Burgers"));
        Assert.False(PermissionService.HasCategoryAccess("Drinks"));

        AuthService.Logout();

        Assert.False(PermissionService.Has("can_print_bill"));
        Assert.False(PermissionService.HasAny("can_print_bill"));
        Assert.False(PermissionService.HasCategoryAccess("Burgers"));
    }
}
