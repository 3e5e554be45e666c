/*
 * Builds a profit and loss summary for a chosen date range and shows it in the window. Generate
 * runs three parameterized SQL queries in order: a revenue breakdown from Orders, an expense total
 * and a salary total. It then subtracts expenses, salaries and discounts from sales to get net
 * profit, and colours that figure green or red. Window_Loaded and BtnThisMonth_Click both set the
 * range to the current month before calling Generate, and BtnGenerate_Click uses whatever the
 * pickers hold.
 */
using System;
using System.Windows;
using JaldaRo.Helpers;

namespace JaldaRo.Views
{
    public partial class ProfitLossWindow : Window
    {
        public ProfitLossWindow() => InitializeComponent();

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The range runs from day 1 of the current month to today, so on day 17 it covers days
            // 1 to 17. Both ends are inclusive because the queries cast timestamps to DATE and
            // compare with >= and <=.
            DpFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            DpTo.SelectedDate   = DateTime.Today;
            Generate();
        }

        private void BtnGenerate_Click(object sender, RoutedEventArgs e) => Generate();

        /// <summary>
        /// Replaces any range the user picked with the current month, then rebuilds the report.
        /// </summary>
        private void BtnThisMonth_Click(object sender, RoutedEventArgs e)
        {
            DpFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            DpTo.SelectedDate   = DateTime.Today;
            Generate();
        }

        private void Generate()
        {
            // An empty From picker falls back to one month before today, and an empty To picker
            // falls back to today. If from ends up after to, every query range is empty and all
            // totals show zero.
            DateTime from = DpFrom.SelectedDate?.Date ?? DateTime.Today.AddMonths(-1);
            DateTime to   = DpTo.SelectedDate?.Date   ?? DateTime.Today;
            TxtPeriod.Text = $"{from:dd MMM yyyy} — {to:dd MMM yyyy}";

            try
            {
                // Revenue
                var revDt = DatabaseHelper.ExecuteQuery(@"
SELECT
  ISNULL(SUM(CASE WHEN OrderStatus='Completed' THEN TotalAmount END), 0) AS TotalSales,
  ISNULL(SUM(CASE WHEN OrderStatus='Completed' AND OrderType='Dine-In' THEN TotalAmount END), 0) AS DineIn,
  ISNULL(SUM(CASE WHEN OrderStatus='Completed' AND OrderType='Takeaway' THEN TotalAmount END), 0) AS Takeaway,
  ISNULL(SUM(CASE WHEN OrderStatus='Completed' AND OrderType='Delivery' THEN TotalAmount END), 0) AS Delivery,
  ISNULL(SUM(CASE WHEN OrderStatus='Completed' THEN DiscountAmount END), 0) AS Discounts,
  ISNULL(SUM(CASE WHEN OrderStatus='Cancelled' THEN 1 END), 0) AS CancelledCount
FROM Orders
WHERE CAST(CreatedAt AS DATE) >= @from AND CAST(CreatedAt AS DATE) <= @to",
                    new Microsoft.Data.SqlClient.SqlParameter("@from", from),
                    new Microsoft.Data.SqlClient.SqlParameter("@to", to));

                // The revenue query returns one row of conditional sums, and ISNULL turns an empty
                // match into 0, so Convert never meets DBNull. Cancelled orders are only counted;
                // their amounts are left out of every sum. If the table has no row, every total
                // stays at 0.
                decimal totalSales = 0, dineIn = 0, takeaway = 0, delivery = 0, discounts = 0;
                int cancelled = 0;
                if (revDt.Rows.Count > 0)
                {
                    var r = revDt.Rows[0];
                    totalSales = Convert.ToDecimal(r["TotalSales"]);
                    dineIn     = Convert.ToDecimal(r["DineIn"]);
                    takeaway   = Convert.ToDecimal(r["Takeaway"]);
                    delivery   = Convert.ToDecimal(r["Delivery"]);
                    discounts  = Convert.ToDecimal(r["Discounts"]);
                    cancelled  = Convert.ToInt32(r["CancelledCount"]);
                }

                // N0 rounds to whole units and adds group separators, so 12345.6 shows as "Rs.
                // 12,346" with separators from the current culture.
                TxtTotalSales.Text  = $"Rs. {totalSales:N0}";
                TxtDineIn.Text      = $"Rs. {dineIn:N0}";
                TxtTakeaway.Text    = $"Rs. {takeaway:N0}";
                TxtDelivery.Text    = $"Rs. {delivery:N0}";
                TxtDiscounts.Text   = $"Rs. {discounts:N0}";
                TxtCancelled.Text   = cancelled.ToString();

                // Expenses
                // A failed query goes to the error message below, so no net profit is shown
                // without its expenses.
                decimal totalExpenses = Convert.ToDecimal(DatabaseHelper.ExecuteScalar(@"
SELECT ISNULL(SUM(Amount), 0) FROM Expenses
WHERE CAST(ExpenseDate AS DATE) >= @from AND CAST(ExpenseDate AS DATE) <= @to",
                    new Microsoft.Data.SqlClient.SqlParameter("@from", from),
                    new Microsoft.Data.SqlClient.SqlParameter("@to", to)) ?? 0);
                TxtTotalExpenses.Text = $"Rs. {totalExpenses:N0}";

                // Salaries
                // Like expenses, a failed salary query aborts the report with the error message.
                decimal salaries = Convert.ToDecimal(DatabaseHelper.ExecuteScalar(@"
SELECT ISNULL(SUM(NetSalary), 0) FROM SalaryPayments
WHERE CAST(PaidOn AS DATE) >= @from AND CAST(PaidOn AS DATE) <= @to",
                    new Microsoft.Data.SqlClient.SqlParameter("@from", from),
                    new Microsoft.Data.SqlClient.SqlParameter("@to", to)) ?? 0);
                TxtSalaries.Text = $"Rs. {salaries:N0}";

                // Net Profit = Sales - Expenses - Salaries - Discounts
                decimal netProfit = totalSales - totalExpenses - salaries - discounts;
                // Sales 50000, expenses 12000, salaries 20000 and discounts 3000 give a net profit
                // of 15000.
                TxtNetProfit.Text = $"Rs. {netProfit:N0}";
                // Zero counts as profitable and shows green; only a negative result turns red. A
                // new brush is built on every run.
                TxtNetProfit.Foreground = netProfit >= 0
                    ? new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#4ADE80"))
                    : new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#EF4444"));
                TxtProfitNote.Text = netProfit >= 0 ? "Profitable" : "Loss — expenses exceed revenue";

                // Summary bar
                TxtSumRevenue.Text  = $"Rs. {totalSales:N0}";
                TxtSumExpenses.Text = $"Rs. {totalExpenses:N0}";
                TxtSumSalaries.Text = $"Rs. {salaries:N0}";
                TxtSumDiscounts.Text = $"Rs. {discounts:N0}";
                TxtSumProfit.Text   = $"Rs. {netProfit:N0}";
                // Reusing the brush chosen above keeps the summary figure the same colour as the
                // main net profit.
                TxtSumProfit.Foreground = TxtNetProfit.Foreground;
            }
            catch (Exception ex)
            {
                // Labels set before the failing query keep their new text, and later ones keep
                // whatever they held before.
                MessageBox.Show("Error: " + ex.Message, "P&L Report", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
