/*
 * Plain data classes that carry rows between the database services and the display layer, with
 * computed read-only properties for formatted text. Every kitchen quantity (stock, recipe
 * ingredient, transfer, wastage) is held in grams, and the shared DisplayQty pattern switches to
 * kilograms at 1000 g. Recipe, RecipeItem and the log classes copy product or item names into
 * their own fields so lists can be shown without lookups. Recipe.Items is filled by a separate
 * query after its parent row is read.
 */
using System;
using System.Collections.Generic;

namespace JaldaRo.Models
{
    public class Category
    {
        public int    CategoryId   { get; set; }
        public string CategoryName { get; set; }
    }

    // ── KitchenStockItem ──────────────────────────────────────────────────
    public class KitchenStockItem
    {
        public int     KitchenStockId    { get; set; }
        public string  ItemName          { get; set; } = "";
        /// <summary>
        /// QuantityGrams and MinQuantityGrams are in grams while CostPerKg is per kilogram, and
        /// CostPerGram bridges the two.
        /// </summary>
        public decimal QuantityGrams     { get; set; }
        public decimal MinQuantityGrams  { get; set; }
        public decimal CostPerKg         { get; set; }   // PKR per kg
        public DateTime LastUpdated      { get; set; }

        // Display: e.g. "2.500 kg" or "500 g"
        public string DisplayQty =>
            QuantityGrams >= 1000
                ? $"{QuantityGrams / 1000:N3} kg"
                : $"{QuantityGrams:N0} g";

        /// <summary>
        /// Same rule as DisplayQty applied to the minimum: exactly 1000 g shows as "1.000 kg", and
        /// the N3/N0 separators follow the current culture.
        /// </summary>
        public string DisplayMin =>
            MinQuantityGrams >= 1000
                ? $"{MinQuantityGrams / 1000:N3} kg"
                : $"{MinQuantityGrams:N0} g";

        /// <summary>
        /// Checked in order: zero or negative stock is OUT OF STOCK, then anything up to and
        /// including the minimum is LOW STOCK. For example, 500 g with a 500 g minimum gives LOW
        /// STOCK.
        /// </summary>
        public string StockStatus =>
            QuantityGrams <= 0 ? "OUT OF STOCK" :
            QuantityGrams <= MinQuantityGrams ? "LOW STOCK" : "OK";

        public decimal CostPerGram  => CostPerKg / 1000m;
        /// <summary>
        /// Example: CostPerKg 800 gives CostPerGram 0.8, so 2500 g of stock is worth 2000, which
        /// StockValueFmt shows as "Rs. 2,000" with no decimals.
        /// </summary>
        public decimal StockValue   => QuantityGrams * CostPerGram;
        public string  StockValueFmt => $"Rs. {StockValue:N0}";
        public string  LastUpdatedFmt => LastUpdated.ToString("dd-MM-yyyy HH:mm");

        // Conversion helpers — always store in grams
        public static decimal KgToGrams(decimal kg) => kg * 1000m;
        public static decimal GramsToKg(decimal g)  => g / 1000m;
        /// <summary>
        /// Unit matching is case-insensitive through ToLower, and a null or unrecognised unit falls
        /// through to grams. For example, ToGrams(2.5m, "KG") is 2500 and ToGrams(2.5m, "lb") is
        /// 2.5.
        /// </summary>
        public static decimal ToGrams(decimal value, string unit) => unit?.ToLower() switch
        {
            "kg" => value * 1000m,
            "g"  => value,
            _    => value,
        };
    }

    /// <summary>
    /// Holds the stored amounts side by side. Nothing here derives SubTotal, DiscountAmount,
    /// GSTAmount or TotalAmount from each other or from Items, so whoever fills the object keeps
    /// them consistent.
    /// </summary>
    public class Order
    {
        public int             OrderId        { get; set; }
        public string          OrderNumber    { get; set; }
        public string          OrderType      { get; set; }
        public int?            TableId        { get; set; }
        public string?         TableNumber    { get; set; }
        public string?         CustomerName   { get; set; }
        public string?         CustomerPhone  { get; set; }
        public string?         DeliveryAddress { get; set; }
        public int             BillNumber       { get; set; }
        public decimal         SubTotal       { get; set; }
        public string          DiscountType   { get; set; }
        public decimal         DiscountValue  { get; set; }
        public decimal         DiscountAmount { get; set; }
        public decimal         GSTPercent     { get; set; }
        public decimal         GSTAmount      { get; set; }
        public decimal         TotalAmount    { get; set; }
        public string          OrderStatus    { get; set; }
        public int             ItemCount      { get; set; }
        public string          Notes          { get; set; } = "";
        public DateTime        CreatedAt      { get; set; }
        public int?            RiderId        { get; set; }
        public List<OrderItem> Items          { get; set; } = new();
        public string          RiderName      { get; set; } = "";  // runtime only
    }

    public class OrderItem
    {
        public int    ProductId   { get; set; }
        public string ProductName { get; set; }
        public string? Size       { get; set; }
        public int    Quantity    { get; set; }
        public decimal UnitPrice  { get; set; }
        /// <summary>
        /// Recomputed on every read, so changing Quantity or UnitPrice updates it; for example, 3
        /// at 250 gives 750.
        /// </summary>
        public decimal TotalPrice => UnitPrice * Quantity;
        /// <summary>
        /// Uses IsNullOrEmpty, so a whitespace-only Size still adds brackets, unlike
        /// Recipe.DisplayName, which uses IsNullOrWhiteSpace.
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(Size)
            ? ProductName : $"{ProductName} ({Size})";
        public string Key { get; set; }
    }

    public class Product
    {
        public int     ProductId    { get; set; }
        public int     CategoryId   { get; set; }
        public string  CategoryName { get; set; }
        public string  ProductName  { get; set; }
        public string? Size         { get; set; }
        public decimal Price        { get; set; }
        public int     Stock        { get; set; }
        /// <summary>
        /// Defaults to 5 for newly created objects until mapping code assigns a stored value.
        /// </summary>
        public int     StockAlert   { get; set; } = 5;
        public bool    IsActive     { get; set; }
        public string  DisplayName  => string.IsNullOrEmpty(Size)
            ? ProductName : $"{ProductName} ({Size})";
    }

    public class Recipe
    {
        public int    RecipeId    { get; set; }
        public int    ProductId   { get; set; }
        public string ProductName { get; set; } = "";   // denormalised for display
        public string Size        { get; set; } = "";
        public string Notes       { get; set; } = "";
        public DateTime CreatedAt { get; set; }

        // Runtime only — not stored in Recipes table
        public List<RecipeItem> Items { get; set; } = new();

        /// <summary>
        /// A whitespace-only Size counts as no size. For example, ProductName "Tea" with Size
        /// "Large" gives "Tea (Large)", and with Size " " gives "Tea".
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(Size)
            ? ProductName
            : ProductName + " (" + Size + ")";
    }

    public class RecipeItem
    {
        public int     RecipeItemId   { get; set; }
        public int     RecipeId       { get; set; }
        public int     KitchenStockId { get; set; }
        public string  ItemName       { get; set; } = "";  // denormalised for display
        public decimal QuantityGrams  { get; set; }        // always stored in GRAMS

        /// <summary>
        /// Same grams-to-kilograms display rule as KitchenStockItem.DisplayQty; for example, 1250 g
        /// shows "1.250 kg".
        /// </summary>
        public string DisplayQty =>
            QuantityGrams >= 1000
                ? $"{QuantityGrams / 1000:N3} kg"
                : $"{QuantityGrams:N0} g";
    }

    // ── StockTransfer ──────────────────────────────────────────────────────
    public class StockTransfer
    {
        public int      TransferId      { get; set; }
        public int      InventoryId     { get; set; }
        public int      KitchenStockId  { get; set; }
        public string   ItemName        { get; set; } = "";   // denormalised
        public decimal  QuantityGrams   { get; set; }         // stored in grams
        public string   TransferredBy   { get; set; } = "";   // username
        public DateTime TransferredAt   { get; set; }
        public string   Notes           { get; set; } = "";

        public string DisplayQty =>
            QuantityGrams >= 1000
                ? $"{QuantityGrams / 1000:N3} kg"
                : $"{QuantityGrams:N0} g";

        /// <summary>
        /// Fixed dd-MM-yyyy HH:mm pattern, the same as KitchenStockItem.LastUpdatedFmt and
        /// WastageLog.DateFmt.
        /// </summary>
        public string DateFmt => TransferredAt.ToString("dd-MM-yyyy HH:mm");
    }

    // ── WastageLog ────────────────────────────────────────────────────────────
    public class WastageLog
    {
        public int      WastageId      { get; set; }
        public int      KitchenStockId { get; set; }
        public string   ItemName       { get; set; } = "";  // denormalised
        public decimal  QuantityGrams  { get; set; }        // always in grams
        public string   Reason         { get; set; } = "";
        public string   Notes          { get; set; } = "";
        public string   LoggedBy       { get; set; } = "";
        public DateTime LoggedAt       { get; set; }

        public string DisplayQty =>
            QuantityGrams >= 1000
                ? $"{QuantityGrams / 1000:N3} kg"
                : $"{QuantityGrams:N0} g";

        public string DateFmt => LoggedAt.ToString("dd-MM-yyyy HH:mm");

        // Allowed reasons
        public static readonly string[] ReasonOptions =
            { "Wastage", "Damage", "Expired", "Cooking Loss", "Other" };
    }

    public class User
    {
        public int    UserId   { get; set; }
        public string Username { get; set; }
        public string Role     { get; set; }
    }

}
