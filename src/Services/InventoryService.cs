/*
 * Keeps main inventory in the Inventory table and a running log of stock changes in
 * StockMovements. InventoryItem and StockMovement are row views with formatted properties for
 * display, and InventoryService loads and saves them. Quantity changes made through AdjustStock
 * update the item and then append a movement row carrying the item's current name, so the log can
 * be read without joining back to Inventory. KitchenService calls AdjustStock when it moves stock
 * to the kitchen.
 */
using System;
using System.Collections.Generic;
using JaldaRo.Helpers;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Services
{
    public class InventoryItem
    {
        public int     InventoryId { get; set; }
        public string  ItemName    { get; set; }
        public string  Unit        { get; set; }
        public decimal Quantity    { get; set; }
        public decimal MinQuantity { get; set; }
        public decimal CostPerUnit { get; set; }
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Value of the stock on hand at cost. Example: 12.5 units at 80 gives 1000.
        /// </summary>
        public decimal StockValue    => Quantity * CostPerUnit;
        /// <summary>
        /// Out of stock wins over low stock: a quantity of 0 or below reads "OUT OF STOCK" even
        /// when MinQuantity is 0. A quantity equal to the minimum already counts as low, so
        /// Quantity 5 with MinQuantity 5 gives "LOW STOCK".
        /// </summary>
        public string  StockStatus   => Quantity <= 0 ? "OUT OF STOCK"
                                      : Quantity <= MinQuantity ? "LOW STOCK" : "OK";
        /// <summary>
        /// N0 rounds to whole rupees, with group separators taken from the current culture.
        /// </summary>
        public string  CostPerUnitFmt => $"Rs. {CostPerUnit:N0}";
        public string  StockValueFmt  => $"Rs. {StockValue:N0}";
        public string  LastUpdatedFmt => LastUpdated.ToString("dd-MM-yyyy HH:mm");
    }

    /// <summary>
    /// One row of StockMovements. Qty is the amount exactly as passed to AdjustStock, and MoveType
    /// carries the direction.
    /// </summary>
    public class StockMovement
    {
        public int      MovementId  { get; set; }
        public int      InventoryId { get; set; }
        public string   ItemName    { get; set; }
        public string   MoveType    { get; set; }
        public decimal  Qty         { get; set; }
        public string   Note        { get; set; }
        public string   ByUser      { get; set; }
        public DateTime MovedAt     { get; set; }
        public string   DateFmt     => MovedAt.ToString("dd-MM-yyyy HH:mm");
    }

    public static class InventoryService
    {
        public static InventoryItem GetById(int inventoryId)
        {
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT * FROM Inventory WHERE InventoryId=@id",
                new SqlParameter("@id", inventoryId));
            return dt.Rows.Count == 0 ? null : Map(dt.Rows[0]);
        }

        public static List<InventoryItem> GetAll()
        {
            var dt   = DatabaseHelper.ExecuteQuery("SELECT * FROM Inventory ORDER BY ItemName");
            var list = new List<InventoryItem>();
            foreach (System.Data.DataRow r in dt.Rows) list.Add(Map(r));
            return list;
        }

        public static List<InventoryItem> GetLowStock()
        {
            // Zero and negative quantities are included, so the list covers both low and
            // out-of-stock items, emptiest first.
            var dt   = DatabaseHelper.ExecuteQuery(
                "SELECT * FROM Inventory WHERE Quantity <= MinQuantity ORDER BY Quantity ASC");
            var list = new List<InventoryItem>();
            foreach (System.Data.DataRow r in dt.Rows) list.Add(Map(r));
            return list;
        }

        public static void Save(InventoryItem item)
        {
            // An InventoryId of 0 marks an unsaved item. The insert does not read back the new id,
            // so the passed item keeps 0. LastUpdated comes from the server clock, not from
            // item.LastUpdated.
            if (item.InventoryId == 0)
                DatabaseHelper.ExecuteNonQuery(@"
INSERT INTO Inventory (ItemName, Unit, Quantity, MinQuantity, CostPerUnit, LastUpdated)
VALUES (@n, @u, @q, @mq, @c, GETDATE())",
                    new SqlParameter("@n",  item.ItemName),
                    new SqlParameter("@u",  item.Unit),
                    new SqlParameter("@q",  item.Quantity),
                    new SqlParameter("@mq", item.MinQuantity),
                    new SqlParameter("@c",  item.CostPerUnit));
            else
                DatabaseHelper.ExecuteNonQuery(@"
UPDATE Inventory SET ItemName=@n, Unit=@u, Quantity=@q, MinQuantity=@mq, CostPerUnit=@c, LastUpdated=GETDATE()
WHERE InventoryId=@id",
                    new SqlParameter("@id", item.InventoryId),
                    new SqlParameter("@n",  item.ItemName),
                    new SqlParameter("@u",  item.Unit),
                    new SqlParameter("@q",  item.Quantity),
                    new SqlParameter("@mq", item.MinQuantity),
                    new SqlParameter("@c",  item.CostPerUnit));
        }

        public static void AdjustStock(int inventoryId, decimal qty, string moveType,
                                       string note, string byUser)
        {
            // Only the exact string "IN" adds stock; any other move type, including "in" in lower
            // case, subtracts. The sign is fixed code text rather than caller text, so the
            // interpolation only picks + or -.
            string sign = moveType == "IN" ? "+" : "-";
            DatabaseHelper.ExecuteNonQuery($@"
UPDATE Inventory SET Quantity = Quantity {sign} @qty, LastUpdated = GETDATE()
WHERE InventoryId = @id",
                new SqlParameter("@qty", qty),
                new SqlParameter("@id",  inventoryId));

            // The name is read after the update so the movement row carries the item's current
            // name. If the lookup yields null, the name falls back to an empty string.
            string itemName = DatabaseHelper.ExecuteScalar(
                "SELECT ItemName FROM Inventory WHERE InventoryId=@id",
                new SqlParameter("@id", inventoryId))?.ToString() ?? "";

            // The movement is written as a separate statement after the stock change, and a null
            // note or user is stored as NULL.
            DatabaseHelper.ExecuteNonQuery(@"
INSERT INTO StockMovements (InventoryId, ItemName, MoveType, Qty, Note, ByUser, MovedAt)
VALUES (@inv, @item, @type, @qty, @note, @user, GETDATE())",
                new SqlParameter("@inv",  inventoryId),
                new SqlParameter("@item", itemName),
                new SqlParameter("@type", moveType),
                new SqlParameter("@qty",  qty),
                new SqlParameter("@note", note  ?? (object)DBNull.Value),
                new SqlParameter("@user", byUser ?? (object)DBNull.Value));
        }

        public static List<StockMovement> GetMovements(int limit = 30)
        {
            // limit is an int placed directly into TOP. Newest movements come first.
            var dt   = DatabaseHelper.ExecuteQuery($@"
SELECT TOP {limit} * FROM StockMovements ORDER BY MovedAt DESC");
            var list = new List<StockMovement>();
            foreach (System.Data.DataRow r in dt.Rows)
                list.Add(new StockMovement
                {
                    MovementId  = (int)     r["MovementId"],
                    InventoryId = (int)     r["InventoryId"],
                    ItemName    = r["ItemName"].ToString(),
                    MoveType    = r["MoveType"].ToString(),
                    Qty         = (decimal) r["Qty"],
                    Note        = r["Note"]?.ToString()   ?? "",
                    ByUser      = r["ByUser"]?.ToString() ?? "",
                    MovedAt     = (DateTime)r["MovedAt"]
                });
            return list;
        }

        /// <summary>
        /// Only the Inventory row is removed; this statement leaves movement rows for the id in
        /// StockMovements.
        /// </summary>
        public static void Delete(int inventoryId) =>
            DatabaseHelper.ExecuteNonQuery(
                "DELETE FROM Inventory WHERE InventoryId=@id",
                new SqlParameter("@id", inventoryId));

        /// <summary>
        /// CostPerUnit is read only when the result set has that column and is 0 otherwise, so
        /// result sets without the column still map.
        /// </summary>
        private static InventoryItem Map(System.Data.DataRow r) => new InventoryItem
        {
            InventoryId = (int)     r["InventoryId"],
            ItemName    = r["ItemName"].ToString(),
            Unit        = r["Unit"].ToString(),
            Quantity    = (decimal) r["Quantity"],
            MinQuantity = (decimal) r["MinQuantity"],
            CostPerUnit = r.Table.Columns.Contains("CostPerUnit")
                          ? (decimal)r["CostPerUnit"] : 0,
            LastUpdated = (DateTime)r["LastUpdated"]
        };
    }
}
