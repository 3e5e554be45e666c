/*
 * Defines two display row models for ingredient usage and the window that activates a license for
 * this machine. The window reads the device ID once at construction and uses it for copying, for
 * the chat link and for activation. As the user types, the key box is reformatted into
 * dash-separated groups of five. Activate sends the key and device ID to LicenseService, caches a
 * successful result, and sets Activated before closing so the opener can check the outcome.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using JaldaRo.Helpers;
using JaldaRo.Services;

namespace JaldaRo.Views
{
    // ── Usage row model ───────────────────────────────────────
    public class IngredientUsageRow
    {
        public string IngredientName { get; set; } = "";
        public decimal CostPerKg     { get; set; }
        public decimal TotalGrams    { get; set; }
        /// <summary>
        /// Cost per kg is scaled by grams, e.g. 2500 g at 400 per kg gives 2.5 × 400 = 1000, shown
        /// as "Rs. 1,000".
        /// </summary>
        public decimal EstCost       => TotalGrams / 1000m * CostPerKg;
        /// <summary>
        /// Switches to kilograms at 1000 g, so 2500 shows "2.50 kg" and 750 shows "750 g".
        /// </summary>
        public string TotalUsedFmt   => TotalGrams >= 1000
            ? $"{TotalGrams / 1000m:N2} kg"
            : $"{TotalGrams:N0} g";
        public string EstCostFmt     => $"Rs. {EstCost:N0}";
    }

    /// <summary>
    /// Splits one ingredient's usage by product: grams per item and the total grams for the
    /// quantity sold.
    /// </summary>
    public class ProductUsageRow
    {
        public string IngredientName { get; set; } = "";
        public string ProductName    { get; set; } = "";
        public int    QtySold        { get; set; }
        public decimal GramsPerItem  { get; set; }
        public decimal TotalGrams    { get; set; }
        public string PerItemFmt     => GramsPerItem >= 1000
            ? $"{GramsPerItem / 1000m:N2} kg"
            : $"{GramsPerItem:N0} g";
        public string TotalUsedFmt   => TotalGrams >= 1000
            ? $"{TotalGrams / 1000m:N2} kg"
            : $"{TotalGrams:N0} g";
    }

    // ── Main ─────────────────────────────────────────────────
    public partial class LicenseWindow : Window
    {
        private readonly string _deviceId;
        /// <summary>
        /// Becomes true only after a successful activation, just before the window closes.
        /// </summary>
        public bool Activated { get; private set; }

        public LicenseWindow()
        {
            InitializeComponent();
            _deviceId = LicenseService.GetDeviceId();
            TxtDeviceId.Text = _deviceId;
        }

        private void BtnCopyDeviceId_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(_deviceId);
            ShowStatus("Device ID copied to clipboard.", success: true);
        }

        /// <summary>
        /// Guards against re-entry, because assigning Text inside the handler raises TextChanged
        /// again.
        /// </summary>
        private bool _formatting = false;
        private void TxtLicenseKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_formatting) return;
            _formatting = true;
            // Uppercases the text and strips dashes so the groups can be rebuilt, e.g. "abcdef"
            // becomes "ABCDE-F".
            string raw = TxtLicenseKey.Text.ToUpper().Replace("-", "");
            string formatted = "";
            // Keeps at most 20 characters, which with three dashes is the 23-character full key.
            for (int i = 0; i < raw.Length && i < 20; i++)
            {
                if (i > 0 && i % 5 == 0) formatted += "-";
                formatted += raw[i];
            }
            int caret = TxtLicenseKey.CaretIndex;
            TxtLicenseKey.Text = formatted;
            // Moves the caret forward and clamps it to the new text length.
            TxtLicenseKey.CaretIndex = Math.Min(formatted.Length, caret + (formatted.Length - TxtLicenseKey.Text.Length + 1));
            _formatting = false;
        }

        private async void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            string key = TxtLicenseKey.Text.Trim().ToUpper();
            // Only the length is checked here; the key's content is judged by the activation call.
            if (key.Length < 23)
            {
                ShowStatus("Please enter a complete license key (XXXXX-XXXXX-XXXXX-XXXXX).", success: false);
                return;
            }

            // The button stays disabled during the await so the key cannot be submitted twice.
            BtnActivate.IsEnabled = false;
            BtnActivate.Content   = "Activating...";
            HideStatus();

            var result = await LicenseService.ActivateAsync(key, _deviceId);

            if (result.Success)
            {
                LicenseService.SaveCache(key, _deviceId, result);
                ShowStatus($"✅ Activated! Expires: {LicenseService.FormatDate(result.ExpiresAt)}", success: true);
                // Leaves the success message visible briefly before the window closes.
                await System.Threading.Tasks.Task.Delay(1200);
                Activated = true;
                Close();
            }
            else
            {
                // Re-enables the button so the user can correct the key and try again.
                ShowStatus($"❌ {result.Message}", success: false);
                BtnActivate.IsEnabled = true;
                BtnActivate.Content   = "Activate License";
            }
        }

        private void ShowStatus(string msg, bool success)
        {
            TxtStatus.Text = msg;
            PanelStatus.Background = new System.Windows.Media.SolidColorBrush(
                success ? System.Windows.Media.Color.FromRgb(6,78,59) : System.Windows.Media.Color.FromRgb(127,29,29));
            TxtStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                success ? System.Windows.Media.Color.FromRgb(74,222,128) : System.Windows.Media.Color.FromRgb(252,165,165));
            PanelStatus.Visibility = Visibility.Visible;
        }

        private void HideStatus() => PanelStatus.Visibility = Visibility.Collapsed;

        private void BtnWhatsApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The device ID is escaped so that it fits safely inside the prefilled message
                // text.
                string url = $"https://wa.me/10000000000?text=Hi%2C%20I%20need%20a%20license%20for%20NorveVik%20POS.%20My%20Device%20ID%3A%20{Uri.EscapeDataString(_deviceId)}";
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch { }
        }
    }
}
