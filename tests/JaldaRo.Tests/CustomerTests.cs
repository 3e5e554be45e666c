/*
 * Tests CustomerService's phone-keyed customer records. UpsertFromOrder counts each order and adds
 * its amount, while EnsureSaved stores the details without counting. A blank phone stores nothing,
 * and the two searches order their matches and limit how many they return. The constructor calls
 * StartUp before each test.
 */
using JaldaRo.Services;

namespace JaldaRo.Tests;

public class CustomerTests : TestPlace
{
    public CustomerTests() => StartUp();

    [Fact]
    public void SalesAddTheCustomerThenCountOrdersAndMoney()
    {
        CustomerService.UpsertFromOrder("Ali", " 0300 ", "Street 1", 500m);
        // The phone is trimmed, so " 0300 " and "0300" are one customer. The blank name and
        // address on the second order keep Ali and Street 1, while the totals reach 2 orders and
        // 800.
        CustomerService.UpsertFromOrder("", "0300", "  ", 300m);

        var c = CustomerService.GetByPhone("0300");
        Assert.Equal(("Ali", "Street 1", 2, 800m), (c.Name, c.Address, c.TotalOrders, c.TotalSpent));

        CustomerService.UpsertFromOrder("Ali Khan", "0300", "Street 2", 100m);
        c = CustomerService.GetByPhone("0300");
        // Names and addresses that are not blank replace the stored ones, and the order count
        // still rises to 3.
        Assert.Equal(("Ali Khan", "Street 2", 3), (c.Name, c.Address, c.TotalOrders));
    }

    [Fact]
    public void EnsureSavedSavesWithoutCounting()
    {
        CustomerService.EnsureSaved("", "0311", "");
        CustomerService.EnsureSaved("Sara", "0311", "Block B");

        var c = CustomerService.GetByPhone("0311");
        Assert.Equal(("Sara", "Block B", 0, 0m), (c.Name, c.Address, c.TotalOrders, c.TotalSpent));
    }

    [Fact]
    public void BlankPhoneIsIgnored()
    {
        CustomerService.UpsertFromOrder("Ali", "  ", "Street 1", 500m);
        CustomerService.EnsureSaved("Ali", "", "Street 1");

        Assert.Null(CustomerService.GetByPhone(" "));
        Assert.Equal(0, CustomerService.GetAll().Rows.Count);
    }

    [Fact]
    public void SearchesMatchTheStartMostFrequentFirstAtMostEight()
    {
        CustomerService.UpsertFromOrder("Alia", "0321", "", 100m);
        CustomerService.UpsertFromOrder("Ali", "0300", "", 100m);
        CustomerService.UpsertFromOrder("Ali", "0300", "", 100m);
        CustomerService.UpsertFromOrder("Sal", "9030", "", 100m);

        // Ali has two orders and Alia one, so Ali comes first. Sal contains "al" and 9030 contains
        // "03", but neither at the start, so neither matches.
        Assert.Equal(new[] { "Ali", "Alia" }, CustomerService.SearchByName("al").Select(c => c.Name));
        Assert.Equal(new[] { "0300", "0321" }, CustomerService.SearchByPhone("03").Select(c => c.Phone));
        Assert.Empty(CustomerService.SearchByName(" "));

        // Eight more names starting with Al make ten matches, which are cut to eight. Ali, who has
        // the most orders, still comes first.
        for (int i = 0; i < 8; i++) CustomerService.EnsureSaved("Alx" + i, "04" + i, "");
        Assert.Equal(8, CustomerService.SearchByName("Al").Count);
        Assert.Equal("Ali", CustomerService.SearchByName("Al")[0].Name);
    }

    [Fact]
    public void GetAllMatchesAnywhereInNameOrPhone()
    {
        CustomerService.EnsureSaved("Ali", "0300", "");
        CustomerService.EnsureSaved("Sal", "0321", "");
        CustomerService.EnsureSaved("Zed", "0555", "");

        // GetAll matches anywhere, unlike the searches: "al" finds Sal as well as Ali, and "32"
        // finds 0321.
        Assert.Equal(new[] { "Ali", "Sal" }, CustomerService.GetAll("al").AsEnumerable().Select(r => (string)r["Name"]).Order());
        Assert.Equal("Sal", (string)Assert.Single(CustomerService.GetAll("32").AsEnumerable())["Name"]);
        Assert.Equal(3, CustomerService.GetAll("").Rows.Count);
    }
}
