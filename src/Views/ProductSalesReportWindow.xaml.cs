/*
 * Reports sales of completed orders per product and size over a chosen period. The preset buttons
 * and the custom-range button each work out a half-open range [from, to), where to is the start of
 * the day after the last included day, and pass it to LoadReport. The date pickers always show the
 * inclusive last day, that is to minus one day. LoadReport runs one grouped query for the
 * per-product rows, ranks them and totals units and revenue. A second query counts distinct
 * orders.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JaldaRo.Helpers;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Views
{
    public partial class ProductSalesReportWindow : Window
    {
        public ProductSalesReportWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Default: Today
            DpFrom.SelectedDate = DateTime.Today;
            DpTo.SelectedDate   = DateTime.Today;
            // to is the start of tomorrow, so the whole of today is included.
            LoadReport(DateTime.Today, DateTime.Today.AddDays(1));
        }

        private void BtnPeriod_Click(object sender, RoutedEventArgs e)
        {
            // Resets every preset button's color and then highlights the one clicked.
            foreach (Button b in new[] { BtnToday, BtnYesterday, BtnWeek, BtnMonth, BtnYear })
                b.Background = new SolidColorBrush(Color.FromRgb(55, 65, 81));

            var btn  = (Button)sender;
            btn.Background = new SolidColorBrush(Color.FromRgb(233, 69, 96));

            DateTime from, to;
            // The button's Tag picks the period; any tag not listed falls back to Today.
            switch (btn.Tag.ToString())
            {
                case "Yesterday":
                    from = DateTime.Today.AddDays(-1);
                    to   = DateTime.Today;
                    break;
                case "Week":
                    // DayOfWeek counts Sunday as 0, so the week starts on Sunday. On a Wednesday
                    // (3) from is three days back, and to is the following Sunday.
                    from = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
                    to   = from.AddDays(7);
                    break;
                case "Month":
                    from = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    to   = from.AddMonths(1);
                    break;
                case "Year":
                    from = new DateTime(DateTime.Today.Year, 1, 1);
                    to   = from.AddYears(1);
                    break;
                default: // Today
                    from = DateTime.Today;
                    to   = DateTime.Today.AddDays(1);
                    break;
            }

            DpFrom.SelectedDate = from;
            // The picker shows the last included day. For example, Month in March gives to = 1
            // April, so the picker shows 31 March.
            DpTo.SelectedDate   = to.AddDays(-1);
            LoadReport(from, to);
        }

        private void BtnApplyCustom_Click(object sender, RoutedEventArgs e)
        {
            if (!DpFrom.SelectedDate.HasValue || !DpTo.SelectedDate.HasValue)
            {
                MessageBox.Show("Please select both From and To dates.", "Date Required",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            DateTime from = DpFrom.SelectedDate.Value.Date;
            // One day is added so the whole To day falls inside the exclusive upper bound.
            DateTime to   = DpTo.SelectedDate.Value.Date.AddDays(1);

            // Since to is already pushed a day forward, equal From and To dates pass and cover one
            // day.
            if (from >= to)
            {
                MessageBox.Show("From date cannot be after To date.", "Invalid Range",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A custom range matches no preset, so all preset highlights are cleared.
            foreach (Button b in new[] { BtnToday, BtnYesterday, BtnWeek, BtnMonth, BtnYear })
                b.Background = new SolidColorBrush(Color.FromRgb(55, 65, 81));

            LoadReport(from, to);
        }

        private void LoadReport(DateTime from, DateTime to)
        {
            // The label subtracts a day from to so it shows the inclusive end date.
            TxtRangeLabel.Text = $"Showing: {from:dd MMM yyyy}  →  {to.AddDays(-1):dd MMM yyyy}";

            decimal totalRevenue = 0;
            int totalUnits       = 0;

            // Query uses order date range { DateFrom = start-of-period, DateTo = start-of-NEXT-period }
            // Filtering: CreatedAt >= DateFrom AND CreatedAt < NextDayStart
            var dt = DatabaseHelper.ExecuteQuery(@"
                SELECT
                    oi.ProductName,
                    ISNULL(NULLIF(oi.Size,''), '—') AS Size,
                    SUM(oi.Quantity)                AS TotalQty,
                    COUNT(DISTINCT oi.OrderId)      AS OrderCount,
                    MAX(oi.UnitPrice)               AS UnitPrice,
                    SUM(oi.TotalPrice)              AS Revenue
                FROM OrderItems oi
                JOIN Orders o ON oi.OrderId = o.OrderId
                WHERE o.OrderStatus = 'Completed'
                  AND o.CreatedAt >= @from
                  AND o.CreatedAt <  @to
                GROUP BY oi.ProductName, oi.Size
                ORDER BY TotalQty DESC",
                new SqlParameter("@from", from),
                new SqlParameter("@to",   to));

            var rows = new List<ProductSalesRow>();
            // Ranks follow the query's order, highest total quantity first; tied products get
            // consecutive ranks in whatever order the query returns them.
            int rank = 1;

            foreach (System.Data.DataRow row in dt.Rows)
            {
                int units       = Convert.ToInt32(row["TotalQty"]);
                int orders      = Convert.ToInt32(row["OrderCount"]);
                decimal revenue = Convert.ToDecimal(row["Revenue"]);
                // This is the highest unit price recorded for the product and size within the
                // range.
                decimal unitPrice = Convert.ToDecimal(row["UnitPrice"]);

                rows.Add(new ProductSalesRow
                {
                    Rank        = rank++,
                    ProductName = row["ProductName"].ToString(),
                    Size        = row["Size"].ToString(),
                    TotalQty    = units,
                    OrderCount  = orders,
                    UnitPriceFmt   = $"Rs. {unitPrice:N0}",
                    RevenueFmt     = $"Rs. {revenue:N0}"
                });

                // These sum the per-group rows, so units and revenue cover every product shown.
                totalUnits += units;
                totalRevenue += revenue;
            }

            // The orders total counts each order once, however many product rows it appears in.
            int totalOrders = Convert.ToInt32(DatabaseHelper.ExecuteScalar(@"
                SELECT COUNT(DISTINCT oi.OrderId)
                FROM OrderItems oi
                JOIN Orders o ON oi.OrderId = o.OrderId
                WHERE o.OrderStatus = 'Completed'
                  AND o.CreatedAt >= @from
                  AND o.CreatedAt <  @to",
                new SqlParameter("@from", from),
                new SqlParameter("@to",   to)));

            // Products counts the grouped rows, so the same product in two sizes counts twice.
            DgSales.ItemsSource = rows;
            TxtTotalProducts.Text = rows.Count.ToString();
            TxtTotalUnits.Text    = totalUnits.ToString("N0");
            TxtTotalOrders.Text   = totalOrders.ToString("N0");
            TxtTotalRevenue.Text  = $"Rs. {totalRevenue:N0}";
        }
    }

    /// <summary>
    /// One report grid row. Prices are kept as preformatted "Rs." strings for display, not as
    /// numbers.
    /// </summary>
    public class ProductSalesRow
    {
        public int Rank { get; set; }
        public string ProductName { get; set; }
        public string Size { get; set; }
        public int TotalQty { get; set; }
        public int OrderCount { get; set; }
        public string UnitPriceFmt { get; set; }
        public string RevenueFmt { get; set; }
    }
}
