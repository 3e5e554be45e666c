/*
 * Tests recipe lookups by product and size, the existence checks, and deletion, building each
 * recipe as the kitchen screen does. Every item points at kitchen stock id 1, since only the names
 * and grams are checked.
 */
using JaldaRo.Helpers;
using JaldaRo.Models;
using JaldaRo.Services;

namespace JaldaRo.Tests;

public class RecipeTests : TestPlace
{
    public RecipeTests() => StartUp();

    /// <summary>As KitchenWindow saves a recipe: the recipe, then its items one by one.</summary>
    private static int SaveRecipe(int productId, string size, params (string Item, decimal Grams)[] items)
    {
        int id = RecipeService.Save(new Recipe { ProductId = productId, ProductName = "Pizza", Size = size });
        foreach (var (item, grams) in items)
            RecipeService.AddItem(new RecipeItem { RecipeId = id, KitchenStockId = 1, ItemName = item, QuantityGrams = grams });
        return id;
    }

    [Fact]
    public void RecipeIsFoundBySizeAndWithoutOne()
    {
        SaveRecipe(7, "", ("Dough", 200m));
        int large = SaveRecipe(7, "L", ("Dough", 400m), ("Cheese", 150m));

        // The size is matched after trimming. The items come back by name, Cheese before Dough,
        // even though Dough was added first.
        var recipe = RecipeService.GetByProduct(7, " L ");
        Assert.Equal(large, recipe!.RecipeId);
        Assert.Equal(new[] { ("Cheese", 150m), ("Dough", 400m) }, recipe.Items.Select(i => (i.ItemName, i.QuantityGrams)));
        Assert.Equal("Pizza (L)", recipe.DisplayName);
        // With no size, the sizeless recipe is found. Asking for S gives null and does not fall
        // back to it.
        Assert.Equal(200m, Assert.Single(RecipeService.GetByProduct(7)!.Items).QuantityGrams);
        Assert.Null(RecipeService.GetByProduct(7, "S"));
        Assert.Null(RecipeService.GetByProduct(8));

        Assert.True(RecipeService.Exists(7));
        Assert.True(RecipeService.Exists(7, "L"));
        Assert.False(RecipeService.Exists(7, "XL"));
    }

    [Fact]
    public void DeleteRemovesTheRecipeAndItsItems()
    {
        int id = SaveRecipe(7, "", ("Dough", 200m), ("Cheese", 100m));

        // Deleting a recipe also removes its items, leaving no recipe rows and no item rows.
        RecipeService.Delete(id);

        Assert.Null(RecipeService.GetWithItems(id));
        Assert.Empty(RecipeService.GetAll());
        Assert.Equal(0, (int)DatabaseHelper.ExecuteScalar("SELECT COUNT(*) FROM RecipeItems")!);
    }
}
