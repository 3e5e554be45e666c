using System.Windows;
using System.Windows.Controls;
using JaldaRo.Helpers;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Views
{
    public partial class SalaryWindow : Window
    {
        private int _selectedStaffId = -1;

        public SalaryWindow()
        {
            InitializeComponent();
            TxtYear.Text = System.DateTime.Now.Year.ToString();
            CmbMonth.SelectedIndex = System.DateTime.Now.Month - 1;
            LoadStaff();
            LoadPayments();
        }

        // ── STAFF ─────────────────────────────────────

        private void LoadStaff()
        {
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT StaffId, Name, Designation, BasicSalary, IsActive FROM Staff ORDER BY Name");
            var xl = new System.Collections.Generic.List<StaffRow>();
            foreach (System.Data.DataRow r in dt.Rows)
                xl.Add(new StaffRow
                {
                    StaffId = (int)r["StaffId"],
                    Name = r["Name"].ToString()!,
                    Designation = r["Designation"].ToString()!,
                    BasicSalary = (decimal)r["BasicSalary"],
                    BasicSalaryText = $"Rs. {(decimal)r["BasicSalary"]:N0}",
                    IsActive = (bool)r["IsActive"] ? "Yes" : "No"
                });
            DgStaff.ItemsSource = xl;

            // Pay dropdown
            CmbPayStaff.Items.Clear();
            foreach (var s in xl)
            {
                var item = new ComboBoxItem
                {
                    Content = s.Name,
                    Tag = $"{s.StaffId}|{s.BasicSalary}",
                    Foreground = System.Windows.Media.Brushes.White
                };
                CmbPayStaff.Items.Add(item);
            }
        }

        private void DgStaff_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgStaff.SelectedItem is StaffRow s)
            {
                _selectedStaffId = s.StaffId;
                TxtStaffName.Text = s.Name;
                TxtDesignation.Text = s.Designation;
                TxtBasicSalary.Text = s.BasicSalary.ToString();
                TxtSelectedStaff.Text = s.Name + " (" + s.Designation + ")";
            }
        }

        private void BtnSaveStaff_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtStaffName.Text))
            { MessageBox.Show("Please enter name!"); return; }
            if (!decimal.TryParse(TxtBasicSalary.Text, out decimal sal))
            { MessageBox.Show("Please enter a valid salary!"); return; }

            try
            {
                DatabaseHelper.ExecuteNonQuery(@"
                    INSERT INTO Staff (Name, Designation, BasicSalary)
                    VALUES (@n,@d,@s)",
                    new SqlParameter("@n", TxtStaffName.Text.Trim()),
                    new SqlParameter("@d", TxtDesignation.Text.Trim()),
                    new SqlParameter("@s", sal));

                MessageBox.Show("Staff saved! ✅");
                ClearStaffForm();
                LoadStaff();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void BtnUpdateStaff_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedStaffId < 0)
            { MessageBox.Show("Please select a staff member!"); return; }
            if (!decimal.TryParse(TxtBasicSalary.Text, out decimal sal))
            { MessageBox.Show("Please enter a valid salary!"); return; }

            try
            {
                DatabaseHelper.ExecuteNonQuery(@"
                    UPDATE Staff SET Name=@n, Designation=@d, BasicSalary=@s
                    WHERE StaffId=@id",
                    new SqlParameter("@n", TxtStaffName.Text.Trim()),
                    new SqlParameter("@d", TxtDesignation.Text.Trim()),
                    new SqlParameter("@s", sal),
                    new SqlParameter("@id", _selectedStaffId));

                MessageBox.Show("Updated! ✅");
                ClearStaffForm();
                LoadStaff();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void BtnDeleteStaff_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedStaffId < 0)
            { MessageBox.Show("Please select a staff member!"); return; }

            if (MessageBox.Show("Delete this staff member?", "Confirm",
                MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

            try
            {
                DatabaseHelper.ExecuteNonQuery(
                    "DELETE FROM Staff WHERE StaffId=@id",
                    new SqlParameter("@id", _selectedStaffId));
                MessageBox.Show("Deleted! ✅");
                ClearStaffForm();
                LoadStaff();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void ClearStaffForm()
        {
            _selectedStaffId = -1;
            TxtStaffName.Text = "";
            TxtDesignation.Text = "";
            TxtBasicSalary.Text = "";
            TxtSelectedStaff.Text = "—";
        }

        // ── PAY SALARY ────────────────────────────────

        private void CmbPayStaff_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CmbPayStaff.SelectedItem is ComboBoxItem item)
            {
                var parts = item.Tag?.ToString()?.Split('|');
                if (parts != null && parts.Length == 2)
                {
                    TxtPayBasic.Text = parts[1];
                    CalculateNet();
                }
            }
        }

        private void TxtSalaryField_Changed(object sender, TextChangedEventArgs e)
            => CalculateNet();

        private void CalculateNet()
        {
            if (TxtPayBasic == null || TxtWorkingDays == null ||
                TxtAdvance == null || TxtFoodBill == null ||
                TxtNetSalary == null) return;

            if (!decimal.TryParse(TxtPayBasic.Text, out decimal basic)) basic = 0;
            if (!decimal.TryParse(TxtWorkingDays.Text, out decimal days)) days = 0;
            if (!decimal.TryParse(TxtAdvance.Text, out decimal adv)) adv = 0;
            if (!decimal.TryParse(TxtFoodBill.Text, out decimal food)) food = 0;

            // Pro-rate by working days
            decimal earned = days > 0
                ? (basic / 26m) * days   // 26 working days standard
                : basic;

            decimal net = System.Math.Max(0, earned - adv - food);
            TxtNetSalary.Text = $"Rs. {net:N0}";
        }

        private void BtnPaySalary_Click(object sender, RoutedEventArgs e)
        {
            if (!(CmbPayStaff.SelectedItem is ComboBoxItem staffItem))
            { MessageBox.Show("Please select a staff member!"); return; }

            var parts = staffItem.Tag?.ToString()?.Split('|');
            if (parts == null || parts.Length != 2) return;
            int staffId = int.Parse(parts[0]);

            if (!decimal.TryParse(TxtPayBasic.Text, out decimal basic)) basic = 0;
            // Days are read as CalculateNet reads them, so a half day pays what the screen shows.
            if (!decimal.TryParse(TxtWorkingDays.Text, out decimal workDays)) workDays = 0;
            if (!decimal.TryParse(TxtAdvance.Text, out decimal adv)) adv = 0;
            if (!decimal.TryParse(TxtFoodBill.Text, out decimal food)) food = 0;

            decimal earned = workDays > 0
                ? (basic / 26m) * workDays
                : basic;
            decimal net = System.Math.Max(0, earned - adv - food);

            string month = (CmbMonth.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
            int year = int.TryParse(TxtYear.Text, out int y) ? y : System.DateTime.Now.Year;

            var result = MessageBox.Show(
                $"Staff: {((CmbPayStaff.SelectedItem as ComboBoxItem)!.Content)}\n" +
                $"Month: {month} {year}\n" +
                $"Net Salary: Rs. {net:N0}\n\n" +
                $"Confirm payment?",
                "Confirm Payment",
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes) return;

            try
            {
                DatabaseHelper.ExecuteNonQuery(@"
                    INSERT INTO SalaryPayments
                    (StaffId, Month, Year, BasicSalary, WorkingDays, Advance, FoodBill, NetSalary, Notes)
                    VALUES (@sid,@mo,@yr,@bs,@wd,@adv,@fb,@net,@notes)",
                    new SqlParameter("@sid", staffId),
                    new SqlParameter("@mo", month),
                    new SqlParameter("@yr", year),
                    new SqlParameter("@bs", basic),
                    new SqlParameter("@wd", (int)workDays),
                    new SqlParameter("@adv", adv),
                    new SqlParameter("@fb", food),
                    new SqlParameter("@net", net),
                    new SqlParameter("@notes", TxtPayNotes.Text));

                MessageBox.Show(
                    $"Salary paid! ✅\nNet: Rs. {net:N0}",
                    "Success", MessageBoxButton.OK, MessageBoxImage.Information);

                // Clear payment fields
                TxtAdvance.Text = "0";
                TxtFoodBill.Text = "0";
                TxtPayNotes.Text = "";
                LoadPayments();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        // ── PAYMENT HISTORY ───────────────────────────

        private void LoadPayments()
        {
            var dt = DatabaseHelper.ExecuteQuery(@"
                SELECT sp.PaymentId, s.Name AS StaffName, sp.Month, sp.Year,
                       sp.BasicSalary, sp.WorkingDays, sp.Advance, sp.FoodBill,
                       sp.NetSalary, sp.PaidOn
                FROM SalaryPayments sp
                JOIN Staff s ON sp.StaffId = s.StaffId
                ORDER BY sp.PaidOn DESC");

            var xl = new System.Collections.Generic.List<PaymentRow>();
            foreach (System.Data.DataRow r in dt.Rows)
                xl.Add(new PaymentRow
                {
                    PaymentId = (int)r["PaymentId"],
                    StaffName = r["StaffName"].ToString()!,
                    Month = r["Month"].ToString()!,
                    Year = (int)r["Year"],
                    BasicText = $"Rs. {(decimal)r["BasicSalary"]:N0}",
                    WorkingDays = (int)r["WorkingDays"],
                    AdvanceText = $"Rs. {(decimal)r["Advance"]:N0}",
                    FoodBillText = $"Rs. {(decimal)r["FoodBill"]:N0}",
                    NetText = $"Rs. {(decimal)r["NetSalary"]:N0}",
                    PaidOnText = System.Convert.ToDateTime(r["PaidOn"]).ToString("dd-MMM-yyyy hh:mm tt")
                });

            DgPayments.ItemsSource = xl;
        }
    }

    // ── ROW MODELS ────────────────────────────────────

    public class StaffRow
    {
        public int StaffId { get; set; }
        public string Name { get; set; } = "";
        public string Designation { get; set; } = "";
        public decimal BasicSalary { get; set; }
        public string BasicSalaryText { get; set; } = "";
        public string IsActive { get; set; } = "";
    }

    public class PaymentRow
    {
        public int PaymentId { get; set; }
        public string StaffName { get; set; } = "";
        public string Month { get; set; } = "";
        public int Year { get; set; }
        public string BasicText { get; set; } = "";
        public int WorkingDays { get; set; }
        public string AdvanceText { get; set; } = "";
        public string FoodBillText { get; set; } = "";
        public string NetText { get; set; } = "";
        public string PaidOnText { get; set; } = "";
    }
}
