/*
 * Modal cash-payment prompt: it pre-fills the cash box with the bill total, recomputes and colours
 * the change on every edit, and on confirmation exposes the parsed amount through CashReceived
 * with Confirmed set true. Enter and Escape in the cash box route to the same handlers as the
 * Print and Cancel buttons.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace JaldaRo.Views
{
    public partial class CashDialog : Window
    {
        private decimal _totalBill;

        public decimal CashReceived { get; private set; }
        public bool Confirmed { get; private set; }

        public CashDialog(decimal totalBill)
        {
            InitializeComponent();
            _totalBill = totalBill;
            TxtTotalBill.Text = $"Rs. {totalBill:N0}";
            // Pre-filling the exact total makes the change start at Rs. 0, and SelectAll lets the
            // first keystroke replace it.
            TxtCash.Text = totalBill.ToString("N0");
            TxtCash.SelectAll();
            TxtCash.Focus();
            CalculateChange();
        }

        private void CalculateChange()
        {
            // Commas are stripped because the N0 pre-fill inserts thousands separators, e.g.
            // "1,500" parses as 1500.
            if (decimal.TryParse(TxtCash.Text.Replace(",", ""), out decimal cash))
            {
                decimal change = cash - _totalBill;
                // Negative change is clamped to zero for display; a shortfall shows only through
                // the orange-red colour, e.g. bill 1500 and cash 1000 shows "Rs. 0" in orange-red.
                TxtChange.Text = $"Rs. {Math.Max(0, change):N0}";
                TxtChange.Foreground = change >= 0
                    ? System.Windows.Media.Brushes.LightGreen
                    : System.Windows.Media.Brushes.OrangeRed;
            }
            else
                TxtChange.Text = "Rs. 0";
        }

        private void TxtCash_Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            CalculateChange();
        }

        private void TxtCash_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) BtnPrint_Click(sender, e);
            if (e.Key == Key.Escape) BtnCancel_Click(sender, e);
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Only unparsable or non-positive amounts block confirmation; a positive amount below
            // the total is accepted.
            if (!decimal.TryParse(TxtCash.Text.Replace(",", ""), out decimal cash) || cash <= 0)
            {
                MessageBox.Show("Please enter a valid amount!", "TS POS",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            CashReceived = cash;
            Confirmed = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Confirmed = false;
            Close();
        }
    }
}
