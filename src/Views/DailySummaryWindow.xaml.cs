/*
 * Builds a one-day sales dashboard: it reads every order created on the chosen date, totals
 * completed orders overall and per order type, counts running orders, then runs a second query for
 * the five best-selling products of that day. The summary loads for today when the window opens
 * and reloads for the picked date through the Load button. TopProductRow is the grid row for the
 * product list, with revenue kept as a preformatted string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using JaldaRo.Helpers;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Views
{
    public class TopProductRow
    {
        public int Rank { get; set; }
        public string Name { get; set; } = "";
        public int QtySold { get; set; }
        public string Revenue { get; set; } = "";
    }

    public partial class DailySummaryWindow : Window
    {
        public DailySummaryWindow()
        {
            InitializeComponent();
            DpDate.SelectedDate = DateTime.Today;
            LoadSummary(DateTime.Today);
        }

        private void BtnLoad_Click(object sender, RoutedEventArgs e)
        {
            // A cleared date picker makes Load do nothing, leaving the previous figures on screen.
            if (DpDate.SelectedDate.HasValue)
                LoadSummary(DpDate.SelectedDate.Value);
        }

        private void LoadSummary(DateTime date)
        {
            TxtDate.Text = date.ToString("dddd, dd MMMM yyyy");

            // ── Main stats ──────────────────────────
            var dt = DatabaseHelper.ExecuteQuery(@"
                SELECT OrderType, TotalAmount, DiscountAmount,
                       GSTAmount, OrderStatus
                FROM Orders
                WHERE CAST(CreatedAt AS DATE) = @d",
                new SqlParameter("@d", date.Date));

            // Counts orders of every status, while the money totals below include completed orders
            // only.
            int totalOrders = dt.Rows.Count;
            decimal totalSales = 0, dineIn = 0, takeaway = 0,
                    delivery = 0, gst = 0, discount = 0;
            int dineInCount = 0, takeawayCount = 0, deliveryCount = 0, runningCount = 0;

            foreach (DataRow r in dt.Rows)
            {
                decimal amt = Convert.ToDecimal(r["TotalAmount"]);
                decimal g = Convert.ToDecimal(r["GSTAmount"]);
                decimal d = Convert.ToDecimal(r["DiscountAmount"]);
                string o = r["OrderType"].ToString()!;
                string s = r["OrderStatus"].ToString()!;

                // Status matching ignores case; orders with any other status add only to the total
                // order count.
                if (s.Equals("Completed", StringComparison.OrdinalIgnoreCase))
                {
                    totalSales += amt;
                    gst += g;
                    discount += d;
                    // Order type matching is exact and case-sensitive; a completed order of
                    // another type adds to sales, GST and discount but to no channel.
                    switch (o)
                    {
                        case "Dine-In": dineIn += amt; dineInCount++; break;
                        case "Takeaway": takeaway += amt; takeawayCount++; break;
                        case "Delivery": delivery += amt; deliveryCount++; break;
                    }
                }
                if (s.Equals("Running", StringComparison.OrdinalIgnoreCase)) runningCount++;
            }

            int totalDone = dineInCount + takeawayCount + deliveryCount;
            // The average divides by the three channel counts, e.g. 3000 in sales from two dine-in
            // and one delivery order gives Rs. 1,000, and no orders gives 0 instead of dividing by
            // zero.
            decimal avg = totalDone > 0 ? totalSales / totalDone : 0;

            TxtTotalOrders.Text = totalOrders.ToString();
            TxtTotalSales.Text = $"Rs. {totalSales:N0}";
            TxtAvgOrder.Text = $"Rs. {avg:N0}";
            TxtDineIn.Text = $"Rs. {dineIn:N0}";
            TxtDineInCount.Text = $"{dineInCount} orders";
            TxtTakeaway.Text = $"Rs. {takeaway:N0}";
            TxtTakeawayCount.Text = $"{takeawayCount} orders";
            TxtDelivery.Text = $"Rs. {delivery:N0}";
            TxtDeliveryCount.Text = $"{deliveryCount} orders";
            TxtGST.Text = $"Rs. {gst:N0}";
            TxtDiscount.Text = $"Rs. {discount:N0}";
            TxtRunning.Text = runningCount.ToString();

            // ── Top 5 products ───────────────────────
            var dtProds = DatabaseHelper.ExecuteQuery(@"
                SELECT TOP 5
                    oi.ProductName,
                    SUM(oi.Quantity)   AS QtySold,
                    SUM(oi.TotalPrice) AS Revenue
                FROM OrderItems oi
                JOIN Orders o ON oi.OrderId = o.OrderId
                WHERE CAST(o.CreatedAt AS DATE) = @d
                  AND o.OrderStatus = 'Completed'
                GROUP BY oi.ProductName
                ORDER BY QtySold DESC",
                new SqlParameter("@d", date.Date));

            var prods = new List<TopProductRow>();
            // Rank follows the row order the query returns, starting at 1.
            int rank = 1;
            foreach (DataRow r in dtProds.Rows)
            {
                prods.Add(new TopProductRow
                {
                    Rank = rank++,
                    Name = r["ProductName"].ToString()!,
                    QtySold = Convert.ToInt32(r["QtySold"]),
                    Revenue = $"Rs. {Convert.ToDecimal(r["Revenue"]):N0}"
                });
            }
            // Assigning a new list replaces the previous day's rows.
            DgTopProducts.ItemsSource = prods;
        }
    }
}
