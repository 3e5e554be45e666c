/*
 * Runs the database start-up twice, then checks that every table exists and that the seed data was
 * written only once.
 */
using JaldaRo.Helpers;
using JaldaRo.Services;

namespace JaldaRo.Tests;

public class StartUpTests : TestPlace
{
    [Fact]
    public void StartUpMakesEveryTableAndSeedsOnce()
    {
        StartUp();
        // The second run must neither fail on the existing tables nor seed a second admin or extra
        // settings.
        StartUp();

        var tables = DatabaseHelper.ExecuteQuery("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES")
            .AsEnumerable().Select(r => (string)r["TABLE_NAME"]).ToList();
        foreach (var t in new[] { "Users", "Categories", "Products", "Settings", "DiningTables", "BillCounter",
                                  "Orders", "OrderItems", "Riders", "Staff", "SalaryPayments", "Expenses",
                                  "Permissions", "UserPermissions", "Customers", "Inventory", "StockMovements",
                                  "DailyClosings", "ProductAddons", "KitchenStock", "Recipes", "RecipeItems",
                                  "StockTransfers", "WastageLogs" })
            Assert.Contains(t, tables);

        Assert.Equal(1, (int)DatabaseHelper.ExecuteScalar("SELECT COUNT(*) FROM Users WHERE Username='admin'")!);
        var settings = DatabaseHelper.ExecuteQuery("SELECT SettingKey, SettingValue FROM Settings")
            .AsEnumerable().ToDictionary(r => (string)r["SettingKey"], r => (string)r["SettingValue"]);
        // There are six settings in all, including the default restaurant name and a GST of 0
        // stored as text.
        Assert.Equal(6, settings.Count);
        Assert.Equal("My Restaurant", settings["RestaurantName"]);
        Assert.Equal("0", settings["GSTPercent"]);
    }
}
