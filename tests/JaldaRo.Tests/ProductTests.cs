/*
 * Tests the menu queries on a fixed set: three categories with one made inactive, and pizza and
 * drink products with one pizza made inactive. Inactive rows never appear, and products show their
 * size in the display name. The distinct list collapses sizes into one row per name.
 */
using JaldaRo.Helpers;
using JaldaRo.Services;

namespace JaldaRo.Tests;

public class ProductTests : TestPlace
{
    private readonly int _pizza, _drinks;

    public ProductTests()
    {
        StartUp();
        _pizza = Seed.Category("Pizza");
        int closed = Seed.Category("Closed");
        _drinks = Seed.Category("Drinks");
        DatabaseHelper.ExecuteNonQuery($"UPDATE Categories SET IsActive=0 WHERE CategoryId={closed}");
        Seed.Product(_pizza, "Tikka", "L", 1500m);
        Seed.Product(_pizza, "Fajita", "S", 700m);
        Seed.Product(_pizza, "Fajita", "L", 1400m);
        int old = Seed.Product(_pizza, "Old Pizza", null, 900m);
        DatabaseHelper.ExecuteNonQuery($"UPDATE Products SET IsActive=0 WHERE ProductId={old}");
        Seed.Product(_drinks, "Cola", null, 100m);
    }

    [Fact]
    public void MenuListsActiveCategoriesAndTheirActiveProducts()
    {
        Assert.Equal(new[] { "Pizza", "Drinks" }, ProductService.GetCategories().Select(c => c.CategoryName));

        var pizzas = ProductService.GetProductsByCategory(_pizza);
        // The list comes back in this exact order, with large Fajita before small, and the
        // inactive Old Pizza is absent.
        Assert.Equal(new[] { "Fajita (L)", "Fajita (S)", "Tikka (L)" }, pizzas.Select(p => p.DisplayName));
        Assert.All(pizzas, p => Assert.Equal("Pizza", p.CategoryName));
    }

    [Fact]
    public void DistinctProductsGiveOneRowPerName()
    {
        var distinct = ProductService.GetDistinctProducts();

        Assert.Equal(new[] { "Cola", "Fajita", "Tikka" }, distinct.Select(p => p.ProductName));
        // Cola comes first, so the first row carries the Drinks category id.
        Assert.Equal(_drinks, distinct[0].CategoryId);
    }

    [Fact]
    public void UpdatePriceChangesThatProductOnly()
    {
        var small = ProductService.GetProductsByCategory(_pizza).Single(p => p.Size == "S");

        ProductService.UpdatePrice(small.ProductId, 750.5m);

        // Only the small Fajita moves to 750.5, while the large Fajita and the Tikka keep 1400 and
        // 1500.
        Assert.Equal(new[] { 1400m, 750.5m, 1500m }, ProductService.GetProductsByCategory(_pizza).Select(p => p.Price));
    }
}
