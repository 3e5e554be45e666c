/*
 * Checks the inventory service against a fresh database: saving, editing and deleting items, stock
 * adjustments with their movement log, and the low-stock list. Every item comes from one builder
 * with a fixed cost per unit. Each test finds its rows through the service's own reads, starting
 * from the empty store the constructor makes.
 */
using JaldaRo.Services;

namespace JaldaRo.Tests;

public class InventoryTests : TestPlace
{
    public InventoryTests() => StartUp();

    /// <summary>
    /// Cost is fixed at 400 per unit, so stock value is quantity times 400: 10 kg of flour gives
    /// 4000.
    /// </summary>
    private static InventoryItem Item(string name, decimal qty, decimal min) =>
        new() { ItemName = name, Unit = "kg", Quantity = qty, MinQuantity = min, CostPerUnit = 400m };

    [Fact]
    public void ItemsAreSavedEditedAndDeleted()
    {
        InventoryService.Save(Item("Flour", 10m, 2m));
        var saved = Assert.Single(InventoryService.GetAll());
        Assert.Equal(("Flour", 10m, 4000m), (saved.ItemName, saved.Quantity, saved.StockValue));

        saved.ItemName = "Wheat Flour";
        saved.Quantity = 12.5m;
        // Saving an item that already carries its InventoryId updates that row and adds no new
        // one, as the single-row asserts show.
        InventoryService.Save(saved);
        var edited = InventoryService.GetById(saved.InventoryId);
        Assert.Equal(("Wheat Flour", 12.5m), (edited.ItemName, edited.Quantity));

        InventoryService.Delete(saved.InventoryId);
        Assert.Empty(InventoryService.GetAll());
        Assert.Null(InventoryService.GetById(saved.InventoryId));
    }

    [Fact]
    public void AdjustStockInAndOutChangesQuantityAndLogsMovements()
    {
        InventoryService.Save(Item("Oil", 5m, 1m));
        int id = InventoryService.GetAll()[0].InventoryId;

        InventoryService.AdjustStock(id, 2.5m, "IN", "Supplier", "admin");
        // 5 + 2.5 − 4 leaves 3.5, and the null note reads back as an empty string.
        InventoryService.AdjustStock(id, 4m, "OUT", null, "admin");

        Assert.Equal(3.5m, InventoryService.GetById(id).Quantity);
        var moves = InventoryService.GetMovements();
        Assert.Equal(new[] { ("IN", 2.5m, "Supplier"), ("OUT", 4m, "") },
            moves.Select(m => (m.MoveType, m.Qty, m.Note)).OrderBy(m => m.MoveType));
        Assert.All(moves, m => Assert.Equal(("Oil", "admin"), (m.ItemName, m.ByUser)));
    }

    [Fact]
    public void LowStockListAgreesWithStockStatus()
    {
        InventoryService.Save(Item("Salt", 0m, 0m));
        InventoryService.Save(Item("Sugar", 1m, 2m));
        // A quantity equal to the minimum counts as low stock. A zero quantity is out of stock
        // even when its minimum is also zero.
        InventoryService.Save(Item("Rice", 2m, 2m));
        InventoryService.Save(Item("Tea", 5m, 2m));

        var low = InventoryService.GetLowStock();

        Assert.Equal(new[] { "Salt", "Sugar", "Rice" }, low.Select(i => i.ItemName));
        Assert.Equal(new[] { "OUT OF STOCK", "LOW STOCK", "LOW STOCK" }, low.Select(i => i.StockStatus));
        Assert.Equal("OK", InventoryService.GetAll().Single(i => i.ItemName == "Tea").StockStatus);
    }
}
