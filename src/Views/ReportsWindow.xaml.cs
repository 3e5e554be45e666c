/*
 * Shows the orders in a date range as headline totals, per-type cards and a detail grid.
 * LoadReport fetches the range through OrderService, keeps it newest first in _allOrders, fills
 * the totals and cards, and then calls ApplyFilter. ApplyFilter narrows that cached list by order
 * type and turns each order into a display row, without querying again. Clicking a card toggles
 * its filter. The quick range buttons reset the filter to All before reloading, while the Load and
 * Refresh buttons keep the current filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JaldaRo.Helpers;
using JaldaRo.Models;
using JaldaRo.Services;

namespace JaldaRo.Views
{
    public partial class ReportsWindow : Window
    {
        /// <summary>
        /// Holds the last successfully loaded range, and every filter works from it. A failed or
        /// rejected load leaves the previous list in place.
        /// </summary>
        private List<Order> _allOrders = new List<Order>();
        /// <summary>
        /// Expected to be "All", "Dine-In", "Takeaway" or "Delivery"; ApplyFilter treats any other
        /// value as All.
        /// </summary>
        private string _activeFilter = "All";

        public ReportsWindow() => InitializeComponent();

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Opens on today's orders only.
            DpFrom.SelectedDate = DateTime.Today;
            DpTo.SelectedDate   = DateTime.Today;
            LoadReport();
        }

        // ─────────────────────────── LOAD ────────────────────────────

        private void LoadReport()
        {
            try
            {
                // With an empty picker the method returns quietly and the previous report stays on
                // screen.
                if (DpFrom.SelectedDate == null || DpTo.SelectedDate == null) return;

                DateTime from = DpFrom.SelectedDate.Value.Date;
                DateTime to   = DpTo.SelectedDate.Value.Date;

                // A reversed range shows a warning and leaves the current data untouched.
                if (from > to)
                {
                    MessageBox.Show("From date cannot be greater than To date.",
                        "TS POS", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The newest-first order carries through to the grid, because the Where calls in
                // ApplyFilter keep sequence order.
                _allOrders = OrderService.GetOrdersByDateRange(from, to)
                                         .OrderByDescending(o => o.CreatedAt)
                                         .ToList();

                // Statuses are compared case-insensitively. Orders with any other status add to
                // the order count but to neither sum, so Completed 500, Running 200 and Cancelled
                // 100 give 3 orders, Rs. 500 completed and Rs. 200 running.
                decimal completedSales = _allOrders.Where(o => string.Equals(o.OrderStatus, "Completed", StringComparison.OrdinalIgnoreCase)).Sum(o => o.TotalAmount);
                decimal runningSales   = _allOrders.Where(o => string.Equals(o.OrderStatus, "Running", StringComparison.OrdinalIgnoreCase)).Sum(o => o.TotalAmount);

                TxtTotalOrders.Text   = _allOrders.Count.ToString();
                TxtCompletedSales.Text = $"Rs. {completedSales:N0}";
                TxtRunningSales.Text   = $"Rs. {runningSales:N0}";

                // The card totals include orders of every status, so together they can exceed the
                // completed sales figure.
                var dineIn   = _allOrders.Where(o => string.Equals(o.OrderType, "Dine-In",   StringComparison.OrdinalIgnoreCase)).ToList();
                var takeaway = _allOrders.Where(o => string.Equals(o.OrderType, "Takeaway",  StringComparison.OrdinalIgnoreCase)).ToList();
                var delivery = _allOrders.Where(o => string.Equals(o.OrderType, "Delivery",  StringComparison.OrdinalIgnoreCase)).ToList();

                TxtDineInSales.Text   = $"Rs. {dineIn.Sum(o => o.TotalAmount):N0}";
                TxtDineInCount.Text   = $"{dineIn.Count} orders";
                TxtTakeawaySales.Text = $"Rs. {takeaway.Sum(o => o.TotalAmount):N0}";
                TxtTakeawayCount.Text = $"{takeaway.Count} orders";
                TxtDeliverySales.Text = $"Rs. {delivery.Sum(o => o.TotalAmount):N0}";
                TxtDeliveryCount.Text = $"{delivery.Count} orders";

                // Reapplying the current filter shows the new data under the same card selection.
                ApplyFilter(_activeFilter);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error generating report: " + ex.Message,
                    "TS POS", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ─────────────────────────── FILTER ──────────────────────────

        private void ApplyFilter(string filter)
        {
            // This is stored first so the card click handlers can tell which filter is active when
            // they toggle.
            _activeFilter = filter;

            // All borders are cleared first so that only the selected card ends up highlighted.
            CardDineIn.BorderBrush   = Brushes.Transparent;
            CardTakeaway.BorderBrush = Brushes.Transparent;
            CardDelivery.BorderBrush = Brushes.Transparent;

            IEnumerable<Order> source = _allOrders;

            // The filter name must match exactly, while order types are matched without regard to
            // case.
            if (filter == "Dine-In")
            {
                source = _allOrders.Where(o => string.Equals(o.OrderType, "Dine-In",  StringComparison.OrdinalIgnoreCase));
                CardDineIn.BorderBrush = new SolidColorBrush(Color.FromRgb(29, 78, 216));
                TxtDetailTitle.Text = "🍽️  Dine-In Orders";
                BtnClearFilter.Visibility = Visibility.Visible;
            }
            else if (filter == "Takeaway")
            {
                source = _allOrders.Where(o => string.Equals(o.OrderType, "Takeaway", StringComparison.OrdinalIgnoreCase));
                CardTakeaway.BorderBrush = new SolidColorBrush(Color.FromRgb(5, 150, 105));
                TxtDetailTitle.Text = "🥡  Takeaway Orders";
                BtnClearFilter.Visibility = Visibility.Visible;
            }
            else if (filter == "Delivery")
            {
                source = _allOrders.Where(o => string.Equals(o.OrderType, "Delivery", StringComparison.OrdinalIgnoreCase));
                CardDelivery.BorderBrush = new SolidColorBrush(Color.FromRgb(180, 83, 9));
                TxtDetailTitle.Text = "🛵  Delivery Orders";
                BtnClearFilter.Visibility = Visibility.Visible;
            }
            else
            {
                TxtDetailTitle.Text = "All Orders";
                BtnClearFilter.Visibility = Visibility.Collapsed;
            }

            // ToList gives the grid a fixed snapshot. Null fields become empty strings, and the
            // time uses a 12-hour clock with AM/PM.
            DgReportOrders.ItemsSource = source.Select(o => new ReportOrderRow
            {
                OrderNumber  = o.OrderNumber ?? "",
                OrderType    = o.OrderType ?? "",
                TableNumber  = o.TableNumber ?? "",
                CustomerName = o.CustomerName ?? "",
                TotalText    = $"Rs. {o.TotalAmount:N0}",
                OrderStatus  = o.OrderStatus ?? "",
                TimeText     = o.CreatedAt.ToString("dd-MMM-yyyy hh:mm tt")
            }).ToList();
        }

        /// <summary>
        /// Clicking the card that is already active returns to All; clicking any other card
        /// switches to it.
        /// </summary>
        private void CardDineIn_Click(object sender, MouseButtonEventArgs e)
            => ApplyFilter(_activeFilter == "Dine-In"   ? "All" : "Dine-In");

        private void CardTakeaway_Click(object sender, MouseButtonEventArgs e)
            => ApplyFilter(_activeFilter == "Takeaway"  ? "All" : "Takeaway");

        private void CardDelivery_Click(object sender, MouseButtonEventArgs e)
            => ApplyFilter(_activeFilter == "Delivery"  ? "All" : "Delivery");

        private void BtnClearFilter_Click(object sender, RoutedEventArgs e)
            => ApplyFilter("All");

        // ─────────────────────── QUICK BUTTONS ───────────────────────

        private void BtnDaily_Click(object sender, RoutedEventArgs e)
        {
            // The filter is reset before loading so that LoadReport reapplies All.
            DpFrom.SelectedDate = DateTime.Today;
            DpTo.SelectedDate   = DateTime.Today;
            _activeFilter       = "All";
            LoadReport();
        }

        private void BtnWeekly_Click(object sender, RoutedEventArgs e)
        {
            DateTime today = DateTime.Today;
            // DayOfWeek counts from Sunday as 0, so Wednesday (3) gives 2 and the range starts on
            // Monday. Sunday gives -1, which becomes 6, so the range reaches back to the previous
            // Monday.
            int diff = (int)today.DayOfWeek - (int)DayOfWeek.Monday;
            if (diff < 0) diff += 7;
            DpFrom.SelectedDate = today.AddDays(-diff).Date;
            DpTo.SelectedDate   = today;
            _activeFilter       = "All";
            LoadReport();
        }

        private void BtnMonthly_Click(object sender, RoutedEventArgs e)
        {
            DateTime today = DateTime.Today;
            // The month runs from day 1 to today.
            DpFrom.SelectedDate = new DateTime(today.Year, today.Month, 1);
            DpTo.SelectedDate   = today;
            _activeFilter       = "All";
            LoadReport();
        }

        /// <summary>
        /// Reloads with the current pickers and keeps the active filter.
        /// </summary>
        private void BtnLoadReport_Click(object sender, RoutedEventArgs e) => LoadReport();

        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadReport();
    }

    /// <summary>
    /// Carries preformatted text for one grid row, with TotalText like "Rs. 1,250" and TimeText
    /// already formatted, so the grid binds plain strings.
    /// </summary>
    public class ReportOrderRow
    {
        public string OrderNumber  { get; set; } = "";
        public string OrderType    { get; set; } = "";
        public string TableNumber  { get; set; } = "";
        public string CustomerName { get; set; } = "";
        public string TotalText    { get; set; } = "";
        public string OrderStatus  { get; set; } = "";
        public string TimeText     { get; set; } = "";
    }
}
