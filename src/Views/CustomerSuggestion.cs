/*
 * Plain data holders that views bind to or fill: a customer suggestion with its display text, a
 * menu flavor with per-size values and per-size product ids, a dining table, and the order-history
 * rows that OrdersWindow builds for its orders and items grids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using JaldaRo.Services;

namespace JaldaRo.Views
{
    public class CustomerSuggItem
    {
        public JaldaRo.Services.CustomerInfo? Customer { get; set; }
        public string Display { get; set; }
        /// <summary>
        /// Returning Display lets a list or combo box that shows items without a template show this
        /// text.
        /// </summary>
        public override string ToString() => Display;
    }

    // ── MenuFlavor helper ─────────────────────────────────────
    public class MenuFlavor
    {
        public string Name { get; set; }
        public int ProductId { get; set; }
        public Dictionary<string, decimal> Sizes { get; set; }
        /// <summary>
        /// The constructor sets only Name, ProductId and Sizes; SizeIds starts empty and must be
        /// filled by the caller, keyed by the same size names as Sizes.
        /// </summary>
        public MenuFlavor(string n, int pid, Dictionary<string,decimal> s)
        { Name = n; ProductId = pid; Sizes = s; }
        /// <summary>Maps each size name to the ProductId of its own row.</summary>
        public Dictionary<string, int> SizeIds { get; } = new();
    }

    // ── DiningTable helper ────────────────────────────────────
    public class DiningTable
    {
        public int TableId { get; set; }
        public string TableNumber { get; set; }
        public bool IsOccupied { get; set; }
    }
    public class OrdersHistoryRow
{
    public int OrderId { get; set; }
    public string OrderNumber { get; set; } = "";
    public string OrderType { get; set; } = "";
    public string TableNumber { get; set; } = "";
    public string CustomerName { get; set; } = "";
    public int ItemsCount { get; set; }
    /// <summary>
    /// The raw amount is kept next to the preformatted TotalText.
    /// </summary>
    public decimal TotalAmount { get; set; }
    public string TotalText { get; set; } = "";
    public string Status { get; set; } = "";
    public string TimeText { get; set; } = "";

    /// <summary>
    /// Defaults to an empty Order so the property is never null. OrdersWindow replaces it with the
    /// loaded order, and reprinting works from it.
    /// </summary>
    public JaldaRo.Models.Order SourceOrder { get; set; } = new JaldaRo.Models.Order();
}

public class OrdersHistoryItemRow
{
    public string DisplayName { get; set; } = "";
    public int Quantity { get; set; }
    public string PriceText { get; set; } = "";
    public string TotalText { get; set; } = "";
}
}
