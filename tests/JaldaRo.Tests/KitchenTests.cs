/*
 * Tests moving stock from the main inventory into kitchen stock, logging wastage, and the
 * newest-first listings of both logs. The constructor logs in and builds a fixed setup: main stock
 * of 5 kg rice and 800 g salt, and kitchen rows for the same two items, with rice empty at a 500 g
 * minimum and salt at 100 g. A transfer lowers the main store in that item's own unit and raises
 * the kitchen grams. It also writes a transfer row and an OUT stock movement.
 */
using JaldaRo.Helpers;
using JaldaRo.Models;
using JaldaRo.Services;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Tests;

public class KitchenTests : TestPlace
{
    /// <summary>
    /// Ids of the two main-inventory rows and the two kitchen-stock rows, in that order.
    /// </summary>
    private readonly int _riceStore, _saltStore, _rice, _salt;

    public KitchenTests()
    {
        StartAndLogIn();
        InventoryService.Save(new InventoryItem { ItemName = "Rice", Unit = "kg", Quantity = 5m });
        InventoryService.Save(new InventoryItem { ItemName = "Salt", Unit = "g", Quantity = 800m });
        _riceStore = InventoryService.GetAll().Single(i => i.ItemName == "Rice").InventoryId;
        _saltStore = InventoryService.GetAll().Single(i => i.ItemName == "Salt").InventoryId;
        _rice = KitchenService.SaveStock(new KitchenStockItem { ItemName = "Rice", MinQuantityGrams = 500m, CostPerKg = 300m });
        _salt = KitchenService.SaveStock(new KitchenStockItem { ItemName = "Salt", QuantityGrams = 100m });
    }

    /// <summary>
    /// Both helpers re-read the row, so asserts see what was stored and not the objects that were
    /// passed in.
    /// </summary>
    private static decimal Grams(int id) => KitchenService.GetStockById(id).QuantityGrams;
    private static decimal Store(int id) => InventoryService.GetById(id).Quantity;

    [Fact]
    public void SaveStockReturnsTheRowIdAndAnEditKeepsTheGrams()
    {
        Assert.Equal(new[] { _rice, _salt }, KitchenService.GetAllStock().Select(s => s.KitchenStockId));
        Assert.NotEqual(_rice, _salt);

        // Passing an existing id edits the row and returns that id. The grams given are ignored,
        // so salt stays at 100 and not 9999.
        int same = KitchenService.SaveStock(new KitchenStockItem { KitchenStockId = _salt, ItemName = "Sea Salt", QuantityGrams = 9999m });

        Assert.Equal(_salt, same);
        var salt = KitchenService.GetStockById(_salt);
        Assert.Equal(("Sea Salt", 100m), (salt.ItemName, salt.QuantityGrams));
    }

    [Fact]
    public void TransferMovesGramsInTheItemsOwnUnitAndIsLogged()
    {
        // Rice is stored in kg, so 1500 g takes 1.5 kg off: 5 − 1.5 = 3.5. Salt is stored in
        // grams, so 300 g takes 300 off: 800 − 300 = 500, and the kitchen goes from 100 to 400.
        KitchenService.TransferToKitchen(_riceStore, _rice, 1500m, "admin", "morning");
        KitchenService.TransferToKitchen(_saltStore, _salt, 300m, "admin");

        Assert.Equal(3.5m, Store(_riceStore));
        Assert.Equal(1500m, Grams(_rice));
        Assert.Equal(500m, Store(_saltStore));
        Assert.Equal(400m, Grams(_salt));
        var rice = KitchenService.GetTransfers().Single(t => t.KitchenStockId == _rice);
        Assert.Equal((_riceStore, "Rice", 1500m, "admin", "morning"),
            (rice.InventoryId, rice.ItemName, rice.QuantityGrams, rice.TransferredBy, rice.Notes));
        Assert.Contains(InventoryService.GetMovements(), m => m.InventoryId == _riceStore && m.MoveType == "OUT" && m.Qty == 1.5m);
    }

    [Fact]
    public void TransferRefusesZeroAndMoreThanMainInventoryHolds()
    {
        Assert.Throws<ArgumentException>(() => KitchenService.TransferToKitchen(_riceStore, _rice, 0m, "admin"));
        // 5001 g is 5.001 kg, just over the 5 kg held, so the transfer is refused with a plain
        // Exception. Zero grams gives an ArgumentException instead.
        var ex = Assert.Throws<Exception>(() => KitchenService.TransferToKitchen(_riceStore, _rice, 5001m, "admin"));
        Assert.StartsWith("Insufficient main inventory", ex.Message);

        // A refused transfer leaves both stocks and the transfer log untouched.
        Assert.Equal(5m, Store(_riceStore));
        Assert.Equal(0m, Grams(_rice));
        Assert.Empty(KitchenService.GetTransfers());
    }

    [Fact]
    public void WastageTakesStockDownAndIsLoggedButZeroIsRefused()
    {
        // 100 − 30 leaves 70 g of salt.
        KitchenService.LogWastage(_salt, 30m, "Damage", "spilt", "admin");

        Assert.Equal(70m, Grams(_salt));
        var log = Assert.Single(KitchenService.GetWastageLogs());
        Assert.Equal(("Salt", 30m, "Damage", "spilt", "admin"), (log.ItemName, log.QuantityGrams, log.Reason, log.Notes, log.LoggedBy));

        Assert.Throws<ArgumentException>(() => KitchenService.LogWastage(_salt, 0m, "Damage", "", "admin"));
        Assert.Equal(70m, Grams(_salt));
    }

    [Fact]
    public void TransfersAndWastageAreListedNewestFirst()
    {
        KitchenService.TransferToKitchen(_riceStore, _rice, 100m, "admin", "first");
        KitchenService.TransferToKitchen(_riceStore, _rice, 200m, "admin", "second");
        KitchenService.LogWastage(_salt, 10m, "Wastage", "first", "admin");
        KitchenService.LogWastage(_salt, 20m, "Wastage", "second", "admin");
        // Otherwise both rows of each log carry nearly the same timestamp. The rows noted first
        // are pushed five minutes back so the newest-first order is certain.
        DatabaseHelper.ExecuteNonQuery("UPDATE StockTransfers SET TransferredAt=@t WHERE Notes='first'", new SqlParameter("@t", DateTime.Now.AddMinutes(-5)));
        DatabaseHelper.ExecuteNonQuery("UPDATE WastageLogs SET LoggedAt=@t WHERE Notes='first'", new SqlParameter("@t", DateTime.Now.AddMinutes(-5)));

        Assert.Equal(new[] { "second", "first" }, KitchenService.GetTransfers().Select(t => t.Notes));
        Assert.Equal(new[] { "second", "first" }, KitchenService.GetWastageLogs().Select(w => w.Notes));
        // The argument caps how many transfers come back.
        Assert.Single(KitchenService.GetTransfers(1));
    }
}
