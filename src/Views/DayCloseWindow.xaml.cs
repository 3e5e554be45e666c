/*
 * Builds an end-of-day summary for one chosen date and, on request, saves it as a closing record
 * and prints it on a receipt printer. LoadData fetches that date's orders, counts completed and
 * running ones, splits completed sales by order type and stores the figures in fields while
 * showing them. The close button reads those same fields, refuses while any order is running, then
 * inserts a DailyClosings row and prints. The fields always describe the last date passed to
 * LoadData, so they must be loaded before closing.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Drawing.Printing;
using JaldaRo.Services;
using JaldaRo.Helpers;
using JaldaRo.Models;

namespace JaldaRo.Views
{
    public partial class DayCloseWindow : Window
    {
        /// <summary>
        /// Figures from the last LoadData call, shared by the display, the database insert and the
        /// printed receipt.
        /// </summary>
        private DateTime _reportDate;
        private int _totalOrders;
        private decimal _totalSales;
        private decimal _dineInSales;
        private decimal _takeawaySales;
        private decimal _deliverySales;
        private int _dineInCount;
        private int _takeawayCount;
        private int _deliveryCount;
        private int _runningCount;
        private decimal _gstCollected;
        private decimal _totalDiscount;
        private decimal _netRevenue;

        public DayCloseWindow() => InitializeComponent();

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DpDate.SelectedDate = DateTime.Today;
            TxtDate.Text = DateTime.Today.ToString("dddd, dd MMMM yyyy");
            // The window starts on today, so closing today works without pressing Load.
            LoadData(DateTime.Today);
        }

        private void BtnLoad_Click(object sender, RoutedEventArgs e)
        {
            // With no date picked, the figures from the previous load are kept unchanged.
            if (!DpDate.SelectedDate.HasValue) return;
            var date = DpDate.SelectedDate.Value.Date;
            TxtDate.Text = date.ToString("dddd, dd MMMM yyyy");
            LoadData(date);
        }

        private void LoadData(DateTime date)
        {
            try
            {
                _reportDate = date;

                // Passing the same date as both bounds asks for a single day's orders.
                var allOrders = OrderService.GetOrdersByDateRange(date, date);

                // ONLY Completed orders count for totals
                var completedOrders = allOrders
                    .Where(o => string.Equals(o.OrderStatus,
                        "Completed",
                        StringComparison.OrdinalIgnoreCase))
                    .ToList();

                // Running orders (an empty status counts as Running; cancelled orders do not)
                var runningOrders = allOrders
                    .Where(OrderStatusMapper.IsActiveOrder)
                    .ToList();

                // Summary from COMPLETED only
                _totalOrders = completedOrders.Count;
                // Running or empty statuses count as running, compared case-insensitively.
                _runningCount = runningOrders.Count;
                // Totals, GST and discount add up completed orders only; running orders only add
                // to the running count.
                _totalSales = completedOrders.Sum(o => o.TotalAmount);
                _gstCollected = completedOrders.Sum(o => o.GSTAmount);
                _totalDiscount = completedOrders.Sum(o => o.DiscountAmount);
                // Net revenue is sales minus discount, for example 5000 in sales with 300 discount
                // gives 4700; GST is not subtracted.
                _netRevenue = _totalSales - _totalDiscount;

                // Order types are matched case-insensitively against three fixed names. A
                // completed order with any other type, or a null one, still counts toward total
                // sales but toward none of the three channels, so the channel sums can be less
                // than the total.
                var dineIn = completedOrders.Where(o => string.Equals(o.OrderType, "Dine-In", StringComparison.OrdinalIgnoreCase)).ToList();
                var takeawayOrders = completedOrders.Where(o => string.Equals(o.OrderType, "Takeaway", StringComparison.OrdinalIgnoreCase)).ToList();
                var deliveryOrders = completedOrders.Where(o => string.Equals(o.OrderType, "Delivery", StringComparison.OrdinalIgnoreCase)).ToList();

                _dineInSales = dineIn.Sum(o => o.TotalAmount);
                _dineInCount = dineIn.Count;
                _takeawaySales = takeawayOrders.Sum(o => o.TotalAmount);
                _takeawayCount = takeawayOrders.Count;
                _deliverySales = deliveryOrders.Sum(o => o.TotalAmount);
                _deliveryCount = deliveryOrders.Count;

                TxtTotalOrders.Text = _totalOrders.ToString();
                // N0 shows amounts with group separators and no decimals, so 1234.5 appears as a
                // whole number.
                TxtTotalSales.Text = $"Rs. {_totalSales:N0}";
                TxtRunning.Text = _runningCount.ToString();
                TxtDineIn.Text = $"Rs. {_dineInSales:N0}";
                TxtDineInCount.Text = $"{_dineInCount} orders";
                TxtTakeaway.Text = $"Rs. {_takeawaySales:N0}";
                TxtTakeawayCount.Text = $"{_takeawayCount} orders";
                TxtDelivery.Text = $"Rs. {_deliverySales:N0}";
                TxtDeliveryCount.Text = $"{_deliveryCount} orders";
                TxtGST.Text = $"Rs. {_gstCollected:N0}";
                TxtDiscount.Text = $"Rs. {_totalDiscount:N0}";
                TxtNet.Text = $"Rs. {_netRevenue:N0}";
            }
            catch (Exception ex)
            {
                // The date failed to load, so no earlier date's figures may be closed under it.
                _totalOrders = _runningCount = 0;
                // The other figure fields keep their earlier values, but with both counts at zero
                // the close button stops at its first check.
                MessageBox.Show("Error loading data: " + ex.Message,
                    "Day Close", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCloseDay_Click(object sender, RoutedEventArgs e)
        {
            // Completed and running counts must both be zero to count as an empty day; a day with
            // only running orders falls through to the block below.
            if (_totalOrders == 0 && _runningCount == 0)
            {
                MessageBox.Show("No orders found for this date.",
                    "Day Close", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Block if any running orders exist
            if (_runningCount > 0)
            {
                // The close stops here. Nothing is saved or printed while any order for the loaded
                // date is still running.
                MessageBox.Show(
                    $"Cannot close day — {_runningCount} running order(s) are still open.\n\n" +
                    $"Please complete or cancel all running orders first.",
                    "Day Close Blocked",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Save comes before print. SaveDayClosingRecord catches its own errors and only warns,
            // so the print step still runs when the insert fails.
            SaveDayClosingRecord();
            PrintDaySummary();
            MessageBox.Show("Day closed successfully. Summary saved and printed.",
                "Day Close", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Inserts one DailyClosings row from the loaded fields, plus the cash-in-hand and notes
        /// text boxes and the current user's name.
        /// </summary>
        private void SaveDayClosingRecord()
        {
            try
            {
                // Cash in hand is stored as the text typed, trimmed, and is not parsed as a number
                // here.
                var cashInHand = TxtCashInHand.Text.Trim();
                var notes = TxtCloseNotes.Text.Trim();
                // With no signed-in user, the record is attributed to "Unknown".
                var closedBy = AuthService.CurrentUser?.Username ?? "Unknown";

                DatabaseHelper.ExecuteNonQuery(@"
INSERT INTO DailyClosings
    (ClosingDate, TotalOrders, TotalSales,
     DineInSales, DineInCount, TakeawaySales, TakeawayCount,
     DeliverySales, DeliveryCount,
     GSTCollected, TotalDiscount, NetRevenue,
     CashInHand, Notes, ClosedBy)
VALUES
    (@date, @orders, @sales,
     @dineIn, @dineInCnt, @takeaway, @takeawayCnt,
     @delivery, @deliveryCnt,
     @gst, @discount, @net,
     @cash, @notes, @by)",
                    new SqlParameter("@date", _reportDate.Date),
                    new SqlParameter("@orders", _totalOrders),
                    new SqlParameter("@sales", _totalSales),
                    new SqlParameter("@dineIn", _dineInSales),
                    new SqlParameter("@dineInCnt", _dineInCount),
                    new SqlParameter("@takeaway", _takeawaySales),
                    new SqlParameter("@takeawayCnt", _takeawayCount),
                    new SqlParameter("@delivery", _deliverySales),
                    new SqlParameter("@deliveryCnt", _deliveryCount),
                    new SqlParameter("@gst", _gstCollected),
                    new SqlParameter("@discount", _totalDiscount),
                    new SqlParameter("@net", _netRevenue),
                    new SqlParameter("@cash", (object)cashInHand ?? DBNull.Value),
                    new SqlParameter("@notes", (object)notes ?? DBNull.Value),
                    new SqlParameter("@by", closedBy));
            }
            catch (Exception ex)
            {
                // Any database error becomes a warning box, so a failed insert never stops the
                // close.
                MessageBox.Show("Warning: Could not save day close record.\n" + ex.Message,
                    "Day Close", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Builds a one-page receipt from the loaded fields and sends it to the configured thermal
        /// printer or, failing that, the default printer.
        /// </summary>
        private void PrintDaySummary()
        {
            // This query runs outside the try block below, so a database error here propagates to
            // the caller.
            var printerName = DatabaseHelper.ExecuteScalar(
                "SELECT SettingValue FROM Settings WHERE SettingKey='ThermalPrinterName'")?.ToString();

            using var pd = new PrintDocument();
            // PaperSize uses hundredths of an inch, so 300 by 1100 is a 3-inch-wide, 11-inch-long
            // receipt.
            pd.DefaultPageSettings.PaperSize = new PaperSize("Receipt", 300, 1100);
            // The configured name is used only when it matches an installed printer
            // case-insensitively; otherwise the document keeps the system default printer.
            if (!string.IsNullOrWhiteSpace(printerName))
                foreach (string p in PrinterSettings.InstalledPrinters)
                    if (string.Equals(p, printerName, StringComparison.OrdinalIgnoreCase))
                    { pd.PrinterSettings.PrinterName = printerName; break; }

            // Capture values before lambda
            var cashInHand = TxtCashInHand.Text.Trim();
            var notes = TxtCloseNotes.Text.Trim();
            // When the setting query returns null, the fixed name after ?? is printed.
            var restName = DatabaseHelper.ExecuteScalar(
                "SELECT SettingValue FROM Settings WHERE SettingKey='RestaurantName'")?.ToString()
                ?? "BrariNor";

            // The handler runs during pd.Print() and sets no HasMorePages, so everything is drawn
            // on a single page.
            pd.PrintPage += (s, e) =>
            {
                var g = e.Graphics;
                // y is a running vertical cursor that every drawn line advances; W is the width
                // used for centred text.
                float y = 10, x = 10, W = 270;
                using var fHead = new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Bold);
                using var fBold = new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Bold);
                using var fReg = new System.Drawing.Font("Arial", 8);
                var br = System.Drawing.Brushes.Black;
                using var center = new System.Drawing.StringFormat { Alignment = System.Drawing.StringAlignment.Center };

                // Draws a 42-dash separator at the cursor and moves down by step, 10 by default.
                void line(float step = 10) { g.DrawString(new string('-', 42), fReg, br, x, y); y += step; }
                void row(string label, string value, bool bold = false)
                {
                    var fi = bold ? fBold : fReg;
                    g.DrawString(label, fi, br, x, y);
                    // Values start 160 units right of the label, giving a two-column layout on the
                    // narrow receipt.
                    g.DrawString(value, fi, br, x + 160, y);
                    y += 12;
                }

                g.DrawString(restName, fHead, br, new System.Drawing.RectangleF(x, y, W, 20), center); y += 22;
                g.DrawString("DAY CLOSE SUMMARY", fBold, br, new System.Drawing.RectangleF(x, y, W, 15), center); y += 16;
                // The printed date is the loaded report date, not today, so closing an earlier day
                // prints that day.
                g.DrawString(_reportDate.ToString("dd-MM-yyyy"), fReg, br, new System.Drawing.RectangleF(x, y, W, 15), center); y += 14;
                line(12);

                row("Total Orders:", _totalOrders.ToString(), true);
                row("Running Orders:", _runningCount.ToString(), false);
                line();
                row("Dine-In:", $"Rs.{_dineInSales:N0}  ({_dineInCount})");
                row("Takeaway:", $"Rs.{_takeawaySales:N0}  ({_takeawayCount})");
                row("Delivery:", $"Rs.{_deliverySales:N0}  ({_deliveryCount})");
                line();
                row("Total Sales:", $"Rs.{_totalSales:N0}", true);
                row("GST Collected:", $"Rs.{_gstCollected:N0}");
                row("Total Discount:", $"Rs.{_totalDiscount:N0}");
                row("Net Revenue:", $"Rs.{_netRevenue:N0}", true);

                // The cash and notes sections, each with its own separator, appear only when their
                // text boxes are not blank.
                if (!string.IsNullOrWhiteSpace(cashInHand)) { line(); row("Cash in Hand:", $"Rs.{cashInHand}", true); }
                if (!string.IsNullOrWhiteSpace(notes)) { line(); g.DrawString("Notes: " + notes, fReg, br, x, y); y += 12; }

                line();
                // Unlike the report date above, this stamp is the actual time of printing.
                g.DrawString($"Printed: {DateTime.Now:dd-MM-yyyy hh:mm tt}", fReg, br, new System.Drawing.RectangleF(x, y, W, 15), center);
                y += 14;
                g.DrawString("Thank You!", fBold, br, new System.Drawing.RectangleF(x, y, W, 15), center);
            };

            // Printer errors become a warning box and are not passed on, so the close button still
            // shows its success message.
            try { pd.Print(); }
            catch (Exception ex)
            {
                MessageBox.Show("Print error: " + ex.Message,
                    "Day Close", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
