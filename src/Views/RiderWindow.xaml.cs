/*
 * Manages the delivery-rider list and a per-rider sales report in one window, reading and writing
 * the Riders table through DatabaseHelper. Choosing a row in the rider grid copies its id, name
 * and cell number into the form. The save, update and delete handlers each write to the database,
 * then clear the form and reload both grids, so the list and the report show the change straight
 * away.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using JaldaRo.Helpers;
using JaldaRo.Services;
using JaldaRo.Models;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Views
{
    public partial class RiderWindow : Window
    {
        /// <summary>
        /// Id of the rider chosen in the grid, or -1 when none is; update and delete refuse to run
        /// while it is below zero.
        /// </summary>
        private int _selectedRiderId = -1;

        public RiderWindow()
        {
            InitializeComponent();
            // Both pickers start on today, so the first report covers only today's completed
            // orders.
            DpRiderFrom.SelectedDate = DateTime.Today;
            DpRiderTo.SelectedDate = DateTime.Today;
            LoadRiders();
            LoadRiderReport();
        }

        private void LoadRiders()
        {
            // Riders come back sorted by name, and each row's IsActive flag becomes the text Yes
            // or No for the grid.
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT RiderId, Name, CellNo, IsActive FROM Riders ORDER BY Name");
            var rows = new List<RiderRow>();
            foreach (DataRow row in dt.Rows)
                rows.Add(new RiderRow
                {
                    RiderId = (int)row["RiderId"],
                    Name = row["Name"].ToString(),
                    CellNo = row["CellNo"].ToString(),
                    IsActive = (bool)row["IsActive"] ? "Yes" : "No"
                });
            DgRiders.ItemsSource = rows;
        }

        private void LoadRiderReport()
        {
            try
            {
                // A cleared picker falls back to today, and .Date drops any time part so the range
                // starts at midnight.
                var from = (DpRiderFrom.SelectedDate ?? DateTime.Today).Date;
                // The upper bound is the next midnight, excluded, so the whole chosen day is in
                // range. For example, 5 Mar becomes 06-Mar 00:00:00.
                var to = (DpRiderTo.SelectedDate ?? DateTime.Today)
                    .Date.AddDays(1);

                // The status and date conditions sit in the LEFT JOIN's ON clause rather than a
                // WHERE, so every rider is listed even with no completed orders in range; such a
                // rider gets OrderCount 0 from COUNT(o.OrderId), TotalSales 0 through ISNULL and a
                // null LastDelivery. Busiest riders come first.
                var dt = DatabaseHelper.ExecuteQuery(@"
SELECT r.RiderId, r.Name AS RiderName,
       COUNT(o.OrderId)       AS OrderCount,
       ISNULL(SUM(o.TotalAmount), 0) AS TotalSales,
       MAX(o.CreatedAt)       AS LastDelivery
FROM Riders r
LEFT JOIN Orders o ON o.RiderId = r.RiderId
    AND o.OrderStatus = 'Completed'
    AND o.CreatedAt >= @from AND o.CreatedAt < @to
GROUP BY r.RiderId, r.Name
ORDER BY OrderCount DESC",
                    new SqlParameter("@from", from),
                    new SqlParameter("@to", to));

                var rows = new List<RiderReportRow>();
                foreach (DataRow row in dt.Rows)
                {
                    int cnt = Convert.ToInt32(row["OrderCount"]);
                    decimal sales = Convert.ToDecimal(row["TotalSales"]);
                    // A null LastDelivery, meaning no completed order in range, shows as a dash.
                    string lastDel = row["LastDelivery"] == DBNull.Value
                        ? "—"
                        : Convert.ToDateTime(row["LastDelivery"])
                            .ToString("dd-MMM-yyyy hh:mm tt");

                    // The average divides sales by the order count and is skipped at zero; for
                    // example 3 orders worth 1,500 give Rs. 500, while 0 orders show a dash. N0
                    // rounds to whole rupees with group separators.
                    rows.Add(new RiderReportRow
                    {
                        RiderName = row["RiderName"].ToString(),
                        OrderCount = cnt,
                        TotalSales = sales,
                        TotalSalesText = $"Rs. {sales:N0}",
                        AvgOrderText = cnt > 0
                            ? $"Rs. {(sales / cnt):N0}"
                            : "—",
                        LastDelivery = lastDel
                    });
                }
                DgRiderReport.ItemsSource = rows;
            }
            catch (Exception ex)
            {
                // An error here is shown in a box, and the grid keeps the rows it had before.
                MessageBox.Show("Error loading rider report: " + ex.Message,
                    "TS POS", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnLoadRiderReport_Click(object sender, RoutedEventArgs e)
            => LoadRiderReport();

        private void DgRiders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var row = DgRiders.SelectedItem as RiderRow;
            // A null selection is ignored, so the form keeps what it already held.
            if (row != null)
            {
                _selectedRiderId = row.RiderId;
                TxtRiderName.Text = row.Name;
                TxtRiderCell.Text = row.CellNo;
                TxtSelected.Text = row.Name + " (" + row.CellNo + ")";
            }
        }

        private void BtnSaveRider_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is required; a blank cell number is saved as an empty string.
            if (string.IsNullOrWhiteSpace(TxtRiderName.Text)) { MessageBox.Show("Please enter rider name!"); return; }
            try
            {
                // Always inserts a new rider, even while one is selected in the grid; changing an
                // existing rider goes through the update handler.
                DatabaseHelper.ExecuteNonQuery("INSERT INTO Riders (Name, CellNo) VALUES (@n, @c)",
                    new Microsoft.Data.SqlClient.SqlParameter("@n", TxtRiderName.Text.Trim()),
                    new Microsoft.Data.SqlClient.SqlParameter("@c", TxtRiderCell.Text.Trim()));
                // The form is cleared before reloading so the old id is dropped, and the report is
                // reloaded as well so the new rider appears with zero orders.
                MessageBox.Show("Rider saved! ✅"); ClearForm(); LoadRiders(); LoadRiderReport();
            }
            catch (Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void BtnUpdateRider_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedRiderId < 0) { MessageBox.Show("Please select a rider!"); return; }
            try
            {
                DatabaseHelper.ExecuteNonQuery("UPDATE Riders SET Name=@n, CellNo=@c WHERE RiderId=@id",
                    new Microsoft.Data.SqlClient.SqlParameter("@n", TxtRiderName.Text.Trim()),
                    new Microsoft.Data.SqlClient.SqlParameter("@c", TxtRiderCell.Text.Trim()),
                    new Microsoft.Data.SqlClient.SqlParameter("@id", _selectedRiderId));
                MessageBox.Show("Updated! ✅"); ClearForm(); LoadRiders(); LoadRiderReport();
            }
            catch (Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void BtnDeleteRider_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedRiderId < 0) { MessageBox.Show("Please select a rider!"); return; }
            // Any answer other than Yes leaves the rider untouched.
            if (MessageBox.Show("Delete this rider?", "Confirm", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery("DELETE FROM Riders WHERE RiderId=@id",
                    new Microsoft.Data.SqlClient.SqlParameter("@id", _selectedRiderId));
                MessageBox.Show("Deleted! ✅"); ClearForm(); LoadRiders(); LoadRiderReport();
            }
            catch (Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void ClearForm()
        {
            // Setting the id back to -1 blocks update and delete until another rider is selected.
            _selectedRiderId = -1;
            TxtRiderName.Text = ""; TxtRiderCell.Text = ""; TxtSelected.Text = "—";
        }
    }

    /// <summary>
    /// Row for the rider grid; IsActive holds the text Yes or No, not a bool.
    /// </summary>
    public class RiderRow
    {
        public int RiderId { get; set; }
        public string Name { get; set; } = "";
        public string CellNo { get; set; } = "";
        public string IsActive { get; set; } = "";
    }
    /// <summary>
    /// One line of the rider report: TotalSales keeps the raw amount, while the Text properties and
    /// LastDelivery are ready-made display strings.
    /// </summary>
    public class RiderReportRow
    {
        public string RiderName { get; set; } = "";
        public int OrderCount { get; set; }
        public decimal TotalSales { get; set; }
        public string TotalSalesText { get; set; } = "";
        public string AvgOrderText { get; set; } = "";
        public string LastDelivery { get; set; } = "";
    }
}
