/*
 * Tests the order life cycle: saving with bill number, table and recipe stock deduction, failed
 * saves that leave nothing behind, edits that replace lines and move tables, closing, and the two
 * kinds of cancellation. The constructor logs in and seeds a burger, a large fries, two tables,
 * 1000 g chicken, 80 g bun, and a burger recipe of 150 g chicken and 50 g bun. Each order takes
 * the next bill number before it is saved.
 */
using JaldaRo.Helpers;
using JaldaRo.Models;
using JaldaRo.Services;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Tests;

public class OrderTests : TestPlace
{
    private readonly int _burger, _fries, _table1, _table2, _chicken, _bun;

    public OrderTests()
    {
        StartAndLogIn();
        int cat = Seed.Category("Burgers");
        _burger = Seed.Product(cat, "Chicken Burger - Regular", null, 500m);
        _fries  = Seed.Product(cat, "Fries", "L", 200m);
        _table1 = Seed.Table("T1");
        _table2 = Seed.Table("T2");
        _chicken = KitchenService.SaveStock(new KitchenStockItem { ItemName = "Chicken", QuantityGrams = 1000m });
        _bun     = KitchenService.SaveStock(new KitchenStockItem { ItemName = "Bun", QuantityGrams = 80m });
        int recipe = RecipeService.Save(new Recipe { ProductId = _burger, ProductName = "Chicken Burger - Regular" });
        RecipeService.AddItem(new RecipeItem { RecipeId = recipe, KitchenStockId = _chicken, ItemName = "Chicken", QuantityGrams = 150m });
        RecipeService.AddItem(new RecipeItem { RecipeId = recipe, KitchenStockId = _bun, ItemName = "Bun", QuantityGrams = 50m });
    }

    /// <summary>A new order as MainWindow.BtnSaveOrder_Click builds it: bill number, then totals.</summary>
    private static Order NewOrder(string type, int? tableId, params OrderItem[] items)
    {
        // Taking a bill number advances the counter, so each call of this helper uses one up.
        int billNo = OrderService.GetNextBillNumber();
        // A fixed discount of 100, then 5% GST on what remains. Lines of 1000 and 200 give 1200,
        // then (1200 − 100) × 5% = 55, for a total of 1155.
        decimal sub = items.Sum(i => i.TotalPrice), disc = 100m, gst = Math.Round((sub - disc) * 5m / 100, 2);
        return new Order
        {
            OrderNumber = $"CB-{DateTime.Now:yyyyMMdd}-{billNo:D3}", BillNumber = billNo,
            OrderType = type, TableId = tableId, Items = items.ToList(),
            SubTotal = sub, DiscountType = "Fixed", DiscountValue = disc, DiscountAmount = disc,
            GSTPercent = 5m, GSTAmount = gst, TotalAmount = sub - disc + gst, CreatedAt = DateTime.Now
        };
    }

    /// <summary>
    /// ProductId is left at 0 and the name is shorter than the seeded one. The save still stores
    /// the burger's id, so the service finds the product from the line, and an unmatched name fails
    /// the save.
    /// </summary>
    private OrderItem Burgers(int quantity) => new() { ProductId = 0, ProductName = "Chicken Burger", Quantity = quantity, UnitPrice = 500m };
    private OrderItem Fries() => new() { ProductId = _fries, ProductName = "Fries", Size = "L", Quantity = 1, UnitPrice = 200m };

    private static bool Occupied(int tableId) =>
        (bool)DatabaseHelper.ExecuteScalar("SELECT IsOccupied FROM DiningTables WHERE TableId=@id", new SqlParameter("@id", tableId))!;

    private decimal Grams(int kitchenStockId) => KitchenService.GetStockById(kitchenStockId).QuantityGrams;

    [Fact]
    public void BillNumbersCountUpWithinADay()
    {
        // On a fresh database the counter starts at 1 and rises by one per call.
        Assert.Equal(new[] { 1, 2, 3 }, new[] { OrderService.GetNextBillNumber(), OrderService.GetNextBillNumber(), OrderService.GetNextBillNumber() });
    }

    [Fact]
    public void SavedDineInOrderIsStoredWithBillNumberTableAndKitchenStock()
    {
        var order = NewOrder("Dine-In", _table1, Burgers(2), Fries());

        int id = OrderService.SaveOrder(order);

        var saved = Assert.Single(OrderService.GetRunningOrders());
        Assert.Equal(id, saved.OrderId);
        Assert.Equal("Running", saved.OrderStatus);
        Assert.Equal(order.OrderNumber, saved.OrderNumber);
        Assert.Equal(1, saved.BillNumber);
        Assert.Equal("T1", saved.TableNumber);
        Assert.Equal(1200m, saved.SubTotal);
        Assert.Equal(55m, saved.GSTAmount);
        Assert.Equal(1155m, saved.TotalAmount);
        var items = OrderService.GetOrderItems(id);
        Assert.Equal(new[] { _burger, _fries }, items.Select(i => i.ProductId).OrderBy(x => x));
        Assert.Equal("L", items.Single(i => i.ProductId == _fries).Size);
        Assert.True(Occupied(_table1));
        // 150 g of chicken and 50 g of bun per burger, two burgers: the bun runs short and stops at zero.
        Assert.Equal(700m, Grams(_chicken));
        Assert.Equal(0m, Grams(_bun));
    }

    [Fact]
    public void UnknownProductFailsTheWholeSave()
    {
        var order = NewOrder("Dine-In", _table1, Fries(), new OrderItem { ProductName = "Pizza", Quantity = 1, UnitPrice = 900m });

        var ex = Assert.Throws<Exception>(() => OrderService.SaveOrder(order));

        Assert.Equal("Product not found: Pizza", ex.Message);
        // Neither the fries line nor the table flag survives, so one bad line undoes the whole
        // save.
        Assert.Equal(0, (int)DatabaseHelper.ExecuteScalar("SELECT COUNT(*) FROM Orders")!);
        Assert.Equal(0, (int)DatabaseHelper.ExecuteScalar("SELECT COUNT(*) FROM OrderItems")!);
        Assert.False(Occupied(_table1));
    }

    [Fact]
    public void UpdateOrderReplacesLinesAndMovesTheTable()
    {
        int id = OrderService.SaveOrder(NewOrder("Dine-In", _table1, Burgers(1)));
        var edit = NewOrder("Dine-In", _table2, Fries());
        // With a zero bill number the update keeps the order's original number 1, even though this
        // edit took number 2.
        edit.BillNumber = 0;

        OrderService.UpdateOrder(id, edit);

        Assert.Equal(_fries, Assert.Single(OrderService.GetOrderItems(id)).ProductId);
        // Moving the order frees the old table and occupies the new one.
        Assert.False(Occupied(_table1));
        Assert.True(Occupied(_table2));
        var saved = Assert.Single(OrderService.GetRunningOrders());
        Assert.Equal("T2", saved.TableNumber);
        Assert.Equal(1, saved.BillNumber);
    }

    [Fact]
    public void ClosedOrderIsCompletedAndLeavesRunningOrders()
    {
        int id = OrderService.SaveOrder(NewOrder("Dine-In", _table1, Fries()));

        OrderService.CloseOrder(id);

        Assert.Empty(OrderService.GetRunningOrders());
        Assert.False(Occupied(_table1));
        // A completed order still appears in today's orders by date range.
        var today = Assert.Single(OrderService.GetOrdersByDateRange(DateTime.Today, DateTime.Today));
        Assert.Equal("Completed", today.OrderStatus);
    }

    [Fact]
    public void CancelForAKitchenReasonPutsTheRecipeGramsBack()
    {
        int id = OrderService.SaveOrder(NewOrder("Dine-In", _table1, Burgers(2)));

        // The Out of Stock reason puts the recipe grams back and logs no waste. Chicken goes 700 +
        // 300 = 1000, and the bun, which was held at 0, gets the full 2 × 50 = 100, above its
        // starting 80.
        OrderService.CancelOrder(id, "Out of Stock — no buns", "admin");

        Assert.Equal(1000m, Grams(_chicken));
        Assert.Equal(100m, Grams(_bun));
        Assert.Empty(KitchenService.GetWastageLogs());
        Assert.False(Occupied(_table1));
        var row = DatabaseHelper.ExecuteQuery("SELECT OrderStatus, CancelReason, CancelledBy FROM Orders").Rows[0];
        Assert.Equal(("Cancelled", "Out of Stock — no buns", "admin"),
            ((string)row["OrderStatus"], (string)row["CancelReason"], (string)row["CancelledBy"]));
    }

    [Fact]
    public void CancelForAnyOtherReasonLogsTheGramsAsWastage()
    {
        int id = OrderService.SaveOrder(NewOrder("Takeaway", null, Burgers(2)));

        OrderService.CancelOrder(id, "Other — customer left", "admin");

        // Chicken stays at 700 because the grams are recorded as waste and not returned.
        Assert.Equal(700m, Grams(_chicken));
        var logs = KitchenService.GetWastageLogs();
        // The logged grams are the full recipe amounts, even for the bun that had only 80 g left.
        Assert.Equal(new[] { ("Bun", 100m), ("Chicken", 300m) },
            logs.Select(l => (l.ItemName, l.QuantityGrams)).OrderBy(x => x.ItemName));
        Assert.All(logs, l => Assert.Equal("Order Cancelled", l.Reason));
    }
}
