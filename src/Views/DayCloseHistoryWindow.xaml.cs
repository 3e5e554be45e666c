/*
 * Browses stored day-closing records over a date range: when the window loads, the range defaults
 * to one month back through today, and the records are queried, mapped into DayClosingRow objects,
 * shown in a grid and summed into totals. Search and Refresh both rerun the same query from the
 * current pickers. Selecting a row fills a detail panel with its per-channel breakdown, and any
 * reload hides that panel. A failure while querying or mapping shows a message box, and the grid
 * and totals keep their earlier contents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JaldaRo.Helpers;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Views
{
    /// <summary>
    /// Holds one closing's raw values for the detail panel together with formatted read-only
    /// strings for grid columns; cash in hand, notes and closer are kept as text.
    /// </summary>
    public class DayClosingRow
    {
        public int ClosingId { get; set; }
        public DateTime ClosingDate { get; set; }
        public int TotalOrders { get; set; }
        public decimal TotalSales { get; set; }
        public decimal DineInSales { get; set; }
        public int DineInCount { get; set; }
        public decimal TakeawaySales { get; set; }
        public int TakeawayCount { get; set; }
        public decimal DeliverySales { get; set; }
        public int DeliveryCount { get; set; }
        public decimal GSTCollected { get; set; }
        public decimal TotalDiscount { get; set; }
        public decimal NetRevenue { get; set; }
        public string? CashInHand { get; set; }
        public string? Notes { get; set; }
        public string? ClosedBy { get; set; }
        public DateTime ClosedAt { get; set; }
        public string ClosingDateFmt => ClosingDate.ToString("dd-MM-yyyy");
        public string TotalSalesFmt => $"Rs. {TotalSales:N0}";
        public string DineInFmt => $"Rs. {DineInSales:N0}";
        public string TakeawayFmt => $"Rs. {TakeawaySales:N0}";
        public string DeliveryFmt => $"Rs. {DeliverySales:N0}";
        public string GSTFmt => $"Rs. {GSTCollected:N0}";
        public string DiscountFmt => $"Rs. {TotalDiscount:N0}";
        public string NetFmt => $"Rs. {NetRevenue:N0}";
        public string ClosedAtFmt => ClosedAt.ToString("dd-MM-yyyy HH:mm");
    }

    public partial class DayCloseHistoryWindow : Window
    {
        public DayCloseHistoryWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DpFrom.SelectedDate = DateTime.Today.AddMonths(-1);
            DpTo.SelectedDate   = DateTime.Today;
            LoadHistory();
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e) => LoadHistory();
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadHistory();

        private void LoadHistory()
        {
            try
            {
                // A cleared picker falls back to the same default bounds used on load, and .Date
                // drops any time part.
                DateTime from = DpFrom.SelectedDate?.Date ?? DateTime.Today.AddMonths(-1);
                DateTime to = DpTo.SelectedDate?.Date ?? DateTime.Today;

                // Both bounds are inclusive, so a single day is searched by setting From and To to
                // the same date; a From later than To returns no rows.
                var dt = DatabaseHelper.ExecuteQuery(@"
SELECT * FROM DailyClosings
WHERE ClosingDate >= @from AND ClosingDate <= @to
ORDER BY ClosingDate DESC",
                    new SqlParameter("@from", from),
                    new SqlParameter("@to", to));

                // Mapping happens before ItemsSource is set, so a bad row throws into the catch
                // and the grid keeps its old list.
                var list = new List<DayClosingRow>();
                foreach (DataRow r in dt.Rows)
                    list.Add(Map(r));

                DgHistory.ItemsSource = list;
                // The new list clears the selection, so the detail panel would otherwise show a
                // record no longer selected.
                PnlDetail.Visibility = Visibility.Collapsed;

                // Summary
                TxtClosingsCount.Text = list.Count.ToString();
                // Totals cover only the listed rows, e.g. two closings with 40 and 35 orders show
                // 75.
                TxtTotalOrders.Text = list.Sum(r => r.TotalOrders).ToString();
                TxtTotalSales.Text = $"Rs. {list.Sum(r => r.TotalSales):N0}";
                TxtNetRevenue.Text = $"Rs. {list.Sum(r => r.NetRevenue):N0}";
                TxtStatus.Text = $"{list.Count} record(s) found  •  {from:dd-MM-yyyy} to {to:dd-MM-yyyy}";
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading history: " + ex.Message,
                    "Day Close History", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DgHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var row = DgHistory.SelectedItem as DayClosingRow;
            // SelectedItem is null when the selection is cleared, for example after the grid
            // reloads, and the panel then hides.
            if (row == null) { PnlDetail.Visibility = Visibility.Collapsed; return; }

            TxtDetailDineIn.Text = $"Rs. {row.DineInSales:N0}";
            TxtDetailDineInCnt.Text = $"{row.DineInCount} orders";
            TxtDetailTakeaway.Text = $"Rs. {row.TakeawaySales:N0}";
            TxtDetailTakeawayCnt.Text = $"{row.TakeawayCount} orders";
            TxtDetailDelivery.Text = $"Rs. {row.DeliverySales:N0}";
            TxtDetailDeliveryCnt.Text = $"{row.DeliveryCount} orders";
            // Map turns a NULL note into an empty string, which is shown here as a dash.
            TxtDetailNotes.Text = string.IsNullOrWhiteSpace(row.Notes) ? "—" : row.Notes;

            PnlDetail.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Direct casts require each numeric and date column to hold exactly an int, decimal or
        /// DateTime with no NULL, or an InvalidCastException reaches the caller's catch; the three
        /// text columns turn NULL into "".
        /// </summary>
        private static DayClosingRow Map(DataRow r) => new DayClosingRow
        {
            ClosingId = (int)r["ClosingId"],
            ClosingDate = (DateTime)r["ClosingDate"],
            TotalOrders = (int)r["TotalOrders"],
            TotalSales = (decimal)r["TotalSales"],
            DineInSales = (decimal)r["DineInSales"],
            DineInCount = (int)r["DineInCount"],
            TakeawaySales = (decimal)r["TakeawaySales"],
            TakeawayCount = (int)r["TakeawayCount"],
            DeliverySales = (decimal)r["DeliverySales"],
            DeliveryCount = (int)r["DeliveryCount"],
            GSTCollected = (decimal)r["GSTCollected"],
            TotalDiscount = (decimal)r["TotalDiscount"],
            NetRevenue = (decimal)r["NetRevenue"],
            CashInHand = r["CashInHand"] == DBNull.Value ? "" : r["CashInHand"].ToString(),
            Notes = r["Notes"] == DBNull.Value ? "" : r["Notes"].ToString(),
            ClosedBy = r["ClosedBy"] == DBNull.Value ? "" : r["ClosedBy"].ToString(),
            ClosedAt = (DateTime)r["ClosedAt"],
        };
    }
}
