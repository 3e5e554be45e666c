/*
 * Two independent types live here: ProductGroupRow is a display row holding up to five size
 * variants of one product (ids and nullable prices) plus ready-made price and status strings for
 * binding, and CancelReasonDialog is a modal prompt that builds a cancellation reason. The dialog
 * fakes a placeholder by swapping grey hint text in and out of the notes box on focus changes, so
 * confirmation must strip that hint before combining it with the chosen reason. Callers read
 * SelectedReason after the window closes, where an empty string means the user did not confirm.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JaldaRo.Helpers;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Views
{
    // ─── ViewModel ───────────────────────────────
    public class ProductGroupRow
    {
        public string? CategoryName { get; set; } = "";
        public string? ProductName  { get; set; } = "";
        public int? IdNone { get; set; }
        public int? IdS    { get; set; }
        public int? IdR    { get; set; }
        public int? IdL    { get; set; }
        public int? IdXL   { get; set; }
        public decimal? PriceNone { get; set; }
        public decimal? PriceS    { get; set; }
        public decimal? PriceR    { get; set; }
        public decimal? PriceL    { get; set; }
        public decimal? PriceXL   { get; set; }
        public bool IsActive      { get; set; }

        /// <summary>
        /// Each size price formats with no decimals, e.g. 1250 gives "Rs. 1,250"; a size with no
        /// price shows "-".
        /// </summary>
        public string PriceNoneFmt => PriceNone.HasValue ? $"Rs. {PriceNone:N0}" : "-";
        public string PriceSFmt    => PriceS.HasValue    ? $"Rs. {PriceS:N0}"    : "-";
        public string PriceRFmt    => PriceR.HasValue    ? $"Rs. {PriceR:N0}"    : "-";
        public string PriceLFmt    => PriceL.HasValue    ? $"Rs. {PriceL:N0}"    : "-";
        public string PriceXLFmt   => PriceXL.HasValue   ? $"Rs. {PriceXL:N0}"   : "-";
        public string IsActiveText => IsActive ? "Yes" : "No";
    }

    // ─── Cancel Reason Dialog ─────────────────────
    public partial class CancelReasonDialog : Window
    {
        /// <summary>
        /// Stays empty unless Confirm is pressed, so closing through Back or the window frame both
        /// yield "".
        /// </summary>
        public string SelectedReason { get; private set; } = "";

        public CancelReasonDialog(string orderNumber)
        {
            InitializeComponent();
            TxtTitle.Text = "Cancel Order: " + orderNumber;
        }

        private void TxtNotes_GotFocus(object sender, RoutedEventArgs e)
        {
            // The hint is recognised by exact text, so a note typed as exactly these words counts
            // as no note.
            if (TxtNotes.Text == "Additional notes (optional)")
            {
                TxtNotes.Text = "";
                TxtNotes.Foreground = System.Windows.Media.Brushes.White;
            }
        }

        private void TxtNotes_LostFocus(object sender, RoutedEventArgs e)
        {
            // Whitespace-only input is treated as empty and replaced by the grey hint again.
            if (string.IsNullOrWhiteSpace(TxtNotes.Text))
            {
                TxtNotes.Text = "Additional notes (optional)";
                TxtNotes.Foreground = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter
                        .ConvertFromString("#9ca3af")!);
            }
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Falls back to "Other" when nothing is selected or the selected item is not a
            // ComboBoxItem.
            string reason = (CbReason.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "Other";
            string notes  = TxtNotes.Text == "Additional notes (optional)" ? "" : TxtNotes.Text.Trim();

            // E.g. reason "Customer left" with note "waited too long" gives "Customer left —
            // waited too long"; without a note only the reason is stored.
            SelectedReason = string.IsNullOrWhiteSpace(notes) ? reason : $"{reason} — {notes}";
            Close();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            SelectedReason = "";
            Close();
        }
    }
}
