/*
 * Tracks kitchen ingredient stock in grams in KitchenStock, separate from main inventory. Stock
 * comes in through AddStock, or through TransferToKitchen, which converts grams to the inventory's
 * unit, takes them out of Inventory via InventoryService.AdjustStock, adds them here and logs a
 * StockTransfers row. Stock goes out through DeductStock, which refuses to overdraw, through
 * LogWastage, which may go below zero and writes a WastageLogs row, and through TryDeductForOrder,
 * which walks each order line's recipe. Updates through SaveStock leave the quantity alone. Each
 * multi-step operation issues its statements separately, in a fixed order.
 */
using System;
using System.Collections.Generic;
using JaldaRo.Helpers;
using JaldaRo.Models;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Services
{
    public static class KitchenService
    {
        // ── Stock CRUD ────────────────────────────────────────
        public static List<KitchenStockItem> GetAllStock()
        {
            var list = new List<KitchenStockItem>();
            var dt   = DatabaseHelper.ExecuteQuery(
                "SELECT * FROM KitchenStock ORDER BY ItemName");
            foreach (System.Data.DataRow r in dt.Rows) list.Add(MapStock(r));
            return list;
        }

        public static KitchenStockItem GetStockById(int kitchenStockId)
        {
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT * FROM KitchenStock WHERE KitchenStockId=@id",
                new SqlParameter("@id", kitchenStockId));
            return dt.Rows.Count == 0 ? null : MapStock(dt.Rows[0]);
        }

        public static List<KitchenStockItem> GetLowStock()
        {
            var list = new List<KitchenStockItem>();
            // Zero and negative quantities are included, emptiest first, so items driven below
            // zero by wastage appear at the top.
            var dt   = DatabaseHelper.ExecuteQuery(
                "SELECT * FROM KitchenStock WHERE QuantityGrams <= MinQuantityGrams ORDER BY QuantityGrams ASC");
            foreach (System.Data.DataRow r in dt.Rows) list.Add(MapStock(r));
            return list;
        }

        public static int SaveStock(KitchenStockItem item)
        {
            // A KitchenStockId of 0 means a new item. The insert and SCOPE_IDENTITY run in one
            // batch, so the returned id is the row just created.
            if (item.KitchenStockId == 0)
            {
                return Convert.ToInt32(
                    DatabaseHelper.ExecuteScalar(@"
INSERT INTO KitchenStock (ItemName, QuantityGrams, MinQuantityGrams, CostPerKg, LastUpdated)
VALUES (@name, @qty, @minQty, @cost, GETDATE());
SELECT CAST(SCOPE_IDENTITY() AS INT);",
                    new SqlParameter("@name",   item.ItemName),
                    new SqlParameter("@qty",    item.QuantityGrams),
                    new SqlParameter("@minQty", item.MinQuantityGrams),
                    new SqlParameter("@cost",   item.CostPerKg)));
            }
            else
            {
                // The update leaves QuantityGrams untouched, so editing an item cannot change its
                // stock; an existing item's id is returned unchanged.
                DatabaseHelper.ExecuteNonQuery(@"
UPDATE KitchenStock
SET ItemName=@name, MinQuantityGrams=@minQty, CostPerKg=@cost, LastUpdated=GETDATE()
WHERE KitchenStockId=@id",
                    new SqlParameter("@name",   item.ItemName),
                    new SqlParameter("@minQty", item.MinQuantityGrams),
                    new SqlParameter("@cost",   item.CostPerKg),
                    new SqlParameter("@id",     item.KitchenStockId));
                return item.KitchenStockId;
            }
        }

        public static void DeleteStock(int kitchenStockId) =>
            DatabaseHelper.ExecuteNonQuery(
                "DELETE FROM KitchenStock WHERE KitchenStockId=@id",
                new SqlParameter("@id", kitchenStockId));

        // ── Stock in/out ──────────────────────────────────────
        public static void AddStock(int kitchenStockId, decimal grams)
        {
            // Zero or negative grams are not rejected here, unlike in RestoreStock.
            DatabaseHelper.ExecuteNonQuery(@"
UPDATE KitchenStock
SET QuantityGrams = QuantityGrams + @g, LastUpdated = GETDATE()
WHERE KitchenStockId = @id",
                new SqlParameter("@g",  grams),
                new SqlParameter("@id", kitchenStockId));
        }

        public static bool DeductStock(int kitchenStockId, decimal grams,
                                       out decimal available)
        {
            // available reports the stock as read here, before any change, and is 0 when the item
            // is missing. Example: with 500g stored, asking for 300 returns true, and asking for
            // 600 returns false with available 500.
            var item = GetStockById(kitchenStockId);
            if (item == null) { available = 0; return false; }
            available = item.QuantityGrams;
            if (item.QuantityGrams < grams) return false;

            // The subtract checks the stock again, so of two concurrent deductions only those the
            // stock still covers are written.
            return DatabaseHelper.ExecuteNonQuery(@"
UPDATE KitchenStock
SET QuantityGrams = QuantityGrams - @g, LastUpdated = GETDATE()
WHERE KitchenStockId = @id AND QuantityGrams >= @g",
                new SqlParameter("@g",  grams),
                new SqlParameter("@id", kitchenStockId)) > 0;
        }

        // ── Transfer from Inventory to Kitchen ────────────────
        // Transfers grams from main inventory to kitchen stock
        public static void TransferToKitchen(int inventoryId, int kitchenStockId,
                                              decimal gramsToTransfer, string byUser,
                                              string notes = "")
        {
            // All validation and the availability check happen before any write, so a thrown
            // exception leaves both stocks unchanged. After that, three separate statements run in
            // order: the inventory deduction (which also logs an OUT movement), the kitchen
            // addition, and the transfer log.
            if (gramsToTransfer <= 0)
                throw new ArgumentException("Transfer quantity must be greater than zero.");

            // Get inventory item to deduct stock
            var invDt = DatabaseHelper.ExecuteQuery(
                "SELECT ItemName, Unit, Quantity FROM Inventory WHERE InventoryId=@id",
                new SqlParameter("@id", inventoryId));
            if (invDt.Rows.Count == 0) throw new Exception("Main inventory item not found.");

            // The unit is lowercased so "KG" and "Kg" match "kg".
            string inventoryUnit = invDt.Rows[0]["Unit"].ToString().ToLower();
            string itemName      = invDt.Rows[0]["ItemName"].ToString();
            decimal invStock     = (decimal)invDt.Rows[0]["Quantity"];

            // Convert grams to inventory unit for deduction
            decimal deductQty    = inventoryUnit switch
            {
                "kg"  => gramsToTransfer / 1000m,
                "g"   => gramsToTransfer,
                _     => gramsToTransfer / 1000m, // default assume kg
            };

            // deductQty is in the inventory's own unit: 2500g becomes 2.5 for "kg" or any
            // unrecognised unit, and stays 2500 for "g". With 2.0 kg stored, a 2.5 kg need throws
            // here.
            if (invStock < deductQty)
                throw new Exception(
                    $"Insufficient main inventory. Available: {invStock} {inventoryUnit}, Needed: {deductQty:N3} {inventoryUnit}");

            // Deduct from main inventory
            InventoryService.AdjustStock(inventoryId, deductQty, "OUT",
                $"Kitchen transfer: {gramsToTransfer:N0}g → Kitchen", byUser);

            // Add to kitchen stock
            AddStock(kitchenStockId, gramsToTransfer);

            // Log the transfer
            DatabaseHelper.ExecuteNonQuery(@"
INSERT INTO StockTransfers (InventoryId, KitchenStockId, ItemName, QuantityGrams, TransferredBy, Notes)
VALUES (@invId, @ksId, @name, @qty, @by, @notes)",
                new SqlParameter("@invId", inventoryId),
                new SqlParameter("@ksId",  kitchenStockId),
                new SqlParameter("@name",  itemName),
                new SqlParameter("@qty",   gramsToTransfer),
                new SqlParameter("@by",    byUser ?? (object)DBNull.Value),
                new SqlParameter("@notes", notes  ?? (object)DBNull.Value));
        }

        public static List<StockTransfer> GetTransfers(int limit = 50)
        {
            var list = new List<StockTransfer>();
            // limit goes straight into TOP, and transfers come newest first. A NULL TransferredBy
            // or Notes becomes an empty string.
            var dt   = DatabaseHelper.ExecuteQuery(
                $"SELECT TOP {limit} * FROM StockTransfers ORDER BY TransferredAt DESC");
            foreach (System.Data.DataRow r in dt.Rows)
                list.Add(new StockTransfer
                {
                    TransferId     = (int)     r["TransferId"],
                    InventoryId    = (int)     r["InventoryId"],
                    KitchenStockId = (int)     r["KitchenStockId"],
                    ItemName       = r["ItemName"].ToString(),
                    QuantityGrams  = (decimal) r["QuantityGrams"],
                    TransferredBy  = r["TransferredBy"] == DBNull.Value ? "" : r["TransferredBy"].ToString(),
                    TransferredAt  = (DateTime)r["TransferredAt"],
                    Notes          = r["Notes"]         == DBNull.Value ? "" : r["Notes"].ToString()
                });
            return list;
        }

        // ── Restore stock (undo a wastage deduction) ──────────
        public static void RestoreStock(int kitchenStockId, decimal grams)
        {
            // Non-positive amounts are ignored rather than rejected, so a zero undo does nothing.
            if (grams <= 0) return;
            DatabaseHelper.ExecuteNonQuery(@"
UPDATE KitchenStock
SET QuantityGrams = QuantityGrams + @g, LastUpdated = GETDATE()
WHERE KitchenStockId = @id",
                new SqlParameter("@g",  grams),
                new SqlParameter("@id", kitchenStockId));
        }

        // ── Log a wastage record without touching stock ───────
        public static void LogWastageRecord(int kitchenStockId, string itemName,
            decimal grams, string reason, string notes, string loggedBy)
        {
            // Only the log row is written; the stock quantity stays as it is. Zero or negative
            // amounts write nothing at all.
            if (grams <= 0) return;
            DatabaseHelper.ExecuteNonQuery(@"
INSERT INTO WastageLogs (KitchenStockId, ItemName, QuantityGrams, Reason, Notes, LoggedBy)
VALUES (@ksId, @name, @qty, @reason, @notes, @by)",
                new SqlParameter("@ksId",   kitchenStockId),
                new SqlParameter("@name",   itemName),
                new SqlParameter("@qty",    grams),
                new SqlParameter("@reason", reason),
                new SqlParameter("@notes",  notes   ?? (object)DBNull.Value),
                new SqlParameter("@by",     loggedBy ?? (object)DBNull.Value));
        }

        // ── Wastage ───────────────────────────────────────────
        public static void LogWastage(int kitchenStockId, decimal grams,
                                      string reason, string notes, string loggedBy)
        {
            // Unlike the other wastage methods, a non-positive amount throws here, and a missing
            // item throws before any write.
            if (grams <= 0) throw new ArgumentException("Wastage quantity must be greater than zero.");

            // The item is read first so the log row can carry its name. Example of going below
            // zero: 200g stored and 350g wasted leaves -150g.
            var item = GetStockById(kitchenStockId);
            if (item == null) throw new Exception("Kitchen stock item not found.");

            // Deduct from kitchen stock (even past zero — report it honestly)
            DatabaseHelper.ExecuteNonQuery(@"
UPDATE KitchenStock
SET QuantityGrams = QuantityGrams - @g, LastUpdated = GETDATE()
WHERE KitchenStockId = @id",
                new SqlParameter("@g",  grams),
                new SqlParameter("@id", kitchenStockId));

            // Log the wastage
            DatabaseHelper.ExecuteNonQuery(@"
INSERT INTO WastageLogs (KitchenStockId, ItemName, QuantityGrams, Reason, Notes, LoggedBy)
VALUES (@ksId, @name, @qty, @reason, @notes, @by)",
                new SqlParameter("@ksId",   kitchenStockId),
                new SqlParameter("@name",   item.ItemName),
                new SqlParameter("@qty",    grams),
                new SqlParameter("@reason", reason ?? "Other"),
                new SqlParameter("@notes",  notes  ?? (object)DBNull.Value),
                new SqlParameter("@by",     loggedBy ?? (object)DBNull.Value));
        }

        public static List<WastageLog> GetWastageLogs(int limit = 50)
        {
            var list = new List<WastageLog>();
            // limit goes straight into TOP, and logs come newest first. A NULL Notes or LoggedBy
            // becomes an empty string.
            var dt   = DatabaseHelper.ExecuteQuery(
                $"SELECT TOP {limit} * FROM WastageLogs ORDER BY LoggedAt DESC");
            foreach (System.Data.DataRow r in dt.Rows)
                list.Add(new WastageLog
                {
                    WastageId     = (int)     r["WastageId"],
                    KitchenStockId= (int)     r["KitchenStockId"],
                    ItemName      = r["ItemName"].ToString(),
                    QuantityGrams = (decimal) r["QuantityGrams"],
                    Reason        = r["Reason"].ToString(),
                    Notes         = r["Notes"]   == DBNull.Value ? "" : r["Notes"].ToString(),
                    LoggedBy      = r["LoggedBy"] == DBNull.Value ? "" : r["LoggedBy"].ToString(),
                    LoggedAt      = (DateTime)r["LoggedAt"]
                });
            return list;
        }

        // ── Called by OrderService.SaveOrder after the order is saved
        // Returns list of low-stock warning messages (empty = no warnings)
        public static List<string> TryDeductForOrder(List<OrderItem> items)
        {
            var warnings = new List<string>();
            // A null or empty item list returns no warnings without touching stock.
            if (items == null || items.Count == 0) return warnings;

            foreach (var item in items)
            {
                // An exception on one order line skips the rest of that line's recipe, but later
                // lines still go through, and the error adds no warning.
                try
                {
                    // The recipe is looked up by product and size, with a null size treated as "".
                    // Lines with no recipe, or a recipe with no ingredients, are skipped.
                    var recipe = RecipeService.GetByProduct(item.ProductId, item.Size ?? "");
                    if (recipe == null || recipe.Items.Count == 0) continue;

                    // Deduct per serve quantity × order quantity
                    foreach (var ri in recipe.Items)
                    {
                        // Grams per serve times the quantity ordered. Example: 150g per serve with
                        // 3 ordered needs 450g.
                        decimal needed = ri.QuantityGrams * item.Quantity;
                        decimal available;
                        bool ok = DeductStock(ri.KitchenStockId, needed, out available);

                        // If insufficient, clamp to what's available (can't go negative in kitchen)
                        if (!ok)
                        {
                            // Still sell — chef can still prepare with what's left
                            // Report the shortfall as a warning
                            if (available > 0)
                            {
                                // Take what's available
                                DeductStock(ri.KitchenStockId, available, out _);
                            }
                            // When stock falls short, whatever remains is taken and a warning is
                            // added. Example: 450g needed with 300g on hand deducts 300g, leaves
                            // 0g, and warns "needed 450g, had 300g". A missing stock item gives
                            // available 0, so nothing is deducted and the warning says 0g.
                            warnings.Add($"LOW STOCK: {ri.ItemName} — needed {needed:N0}g, had {available:N0}g");
                        }
                    }
                }
                catch { /* never block the sale */ }
            }

            // The list reports shortfalls only, not levels below MinQuantityGrams. It is empty
            // when every ingredient was covered, or when its line had no recipe or failed.
            return warnings;
        }

        /// <summary>
        /// Every column is cast directly, so a NULL in any of them makes mapping throw.
        /// </summary>
        private static KitchenStockItem MapStock(System.Data.DataRow r) =>
            new KitchenStockItem
            {
                KitchenStockId   = (int)     r["KitchenStockId"],
                ItemName         = r["ItemName"].ToString(),
                QuantityGrams    = (decimal) r["QuantityGrams"],
                MinQuantityGrams = (decimal) r["MinQuantityGrams"],
                CostPerKg        = (decimal) r["CostPerKg"],
                LastUpdated      = (DateTime)r["LastUpdated"],
            };
    }
}
