/*
 * Prints an order receipt through System.Drawing printing, and can open a cash drawer by sending
 * raw bytes through the Windows print spooler API. PrintReceipt and PrintReceiptWithCash store the
 * order and cash amount in static fields, then call DoPrint. DoPrint's PrintPage handler reads
 * those fields while drawing, so only one print should run at a time. Both printing and the drawer
 * take the printer name from the ThermalPrinterName setting. PrintPage draws from top to bottom
 * with a running y offset that every row and divider moves down.
 */
using JaldaRo.Helpers;
using JaldaRo.Models;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace JaldaRo.Services
{
    public static class ReceiptService
    {
        /// <summary>
        /// Handed from the public entry points to PrintPage. They are overwritten before every
        /// print and stay set afterwards.
        /// </summary>
        private static Order _order;
        private static decimal _cashReceived;

        /// <summary>
        /// Spooler calls that SendRawToPrinter makes in this order: open, start document, start
        /// page, write, end page, end document, close.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinter",
            SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool OpenPrinter(
            string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter",
            SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinter",
            SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool StartDocPrinter(
            IntPtr hPrinter, int level, DOCINFOA di);

        [DllImport("winspool.drv", EntryPoint = "StartPagePrinter",
            SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "WritePrinter",
            SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter,
            byte[] pBytes, int dwCount, out int dwWritten);

        [DllImport("winspool.drv", EntryPoint = "EndPagePrinter",
            SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "EndDocPrinter",
            SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        /// <summary>
        /// Sequential layout with ANSI strings mirrors the level-1 document info structure that
        /// StartDocPrinter receives. Because it is a class, it is passed to native code by
        /// reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class DOCINFOA
        {
            public string pDocName;
            public string pOutputFile;
            public string pDataType;
        }

        public static void PrintReceipt(Order order)
        {
            _order = order;
            // Zero suppresses the cash and change rows, which PrintPage draws only when the amount
            // is above zero.
            _cashReceived = 0;
            DoPrint();
        }

        public static void PrintReceiptWithCash(Order order, decimal cashReceived)
        {
            _order = order;
            // A zero or negative amount prints the same receipt as PrintReceipt.
            _cashReceived = cashReceived;
            DoPrint();
        }

        public static void OpenCashDrawer()
        {
            // Every failure, from the settings query to the spooler, is swallowed, so the caller
            // never sees an error.
            try
            {
                string printerName = DatabaseHelper.ExecuteScalar(
                    "SELECT SettingValue FROM Settings WHERE SettingKey='ThermalPrinterName'")
                    ?.ToString();
                // Without a configured name, no drawer command is sent.
                if (string.IsNullOrWhiteSpace(printerName)) return;

                // ESC p m t1 t2 — standard drawer kick (pin 2)
                byte[] drawerKick = { 0x1B, 0x70, 0x00, 0x19, 0xFA };

                var doc = new PrintDocument();
                doc.PrinterSettings.PrinterName = printerName;
                doc.PrintPage += (s, e) => { e.HasMorePages = false; };

                // Send raw ESC/P command directly to printer port
                SendRawToPrinter(printerName, drawerKick);
            }
            catch { }
        }

        private static void SendRawToPrinter(string printerName, byte[] data)
        {
            // The "RAW" data type makes the spooler pass the bytes to the printer unchanged. If
            // OpenPrinter fails the method returns quietly; otherwise the finally block releases
            // the handle even if a later call throws.
            var di = new DOCINFOA { pDocName = "Cash Drawer", pDataType = "RAW" };
            if (!OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
                return;
            try
            {
                StartDocPrinter(hPrinter, 1, di);
                StartPagePrinter(hPrinter);
                WritePrinter(hPrinter, data, data.Length, out _);
                EndPagePrinter(hPrinter);
                EndDocPrinter(hPrinter);
            }
            finally { ClosePrinter(hPrinter); }
        }

        private static void DoPrint()
        {
            string printerName = DatabaseHelper.ExecuteScalar(
                "SELECT SettingValue FROM Settings WHERE SettingKey='ThermalPrinterName'")
                ?.ToString();
            using var doc = new PrintDocument();
            // The 1100 height is 11 inches. PrintPage never sets HasMorePages, so the receipt
            // prints as a single page of that length.
            doc.DefaultPageSettings.PaperSize =
                new PaperSize("Receipt", 315, 1100); // 315 hundredths = 3.15 inch = 80mm
            if (!string.IsNullOrWhiteSpace(printerName))
            {
                bool found = false;
                // Names are matched against the installed printers without regard to case. A
                // missing or unknown name leaves the system default printer in place.
                foreach (string p in PrinterSettings.InstalledPrinters)
                { if (string.Equals(p, printerName, System.StringComparison.OrdinalIgnoreCase)) { found = true; break; } }
                if (found) doc.PrinterSettings.PrinterName = printerName;
            }
            // No manual font scaling — DefaultPageSettings.PaperSize is set correctly above
            doc.PrintPage += PrintPage;
            // Print failures are shown in a message box and not rethrown, so the caller carries on
            // as if printing had finished.
            try { doc.Print(); }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    "Print error: " + ex.Message + "\n\nPlease check the printer name in Admin Settings.",
                    "Print Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
            }
        }

        private static void PrintPage(object sender, PrintPageEventArgs e)
        {
            // Layout uses the page's hundredths-of-an-inch units with an 8-unit margin on each
            // side. On the 315-wide page, w = 299.
            Graphics g  = e.Graphics;
            float x     = 8f;
            float w     = e.PageBounds.Width - (x * 2);
            float y     = 10f;

            using var fontBus    = new Font("Arial", 13, FontStyle.Bold);
            using var fontSub    = new Font("Arial",  9, FontStyle.Regular);
            using var fontReg    = new Font("Arial",  8, FontStyle.Regular);
            using var fontBold   = new Font("Arial",  8, FontStyle.Bold);
            using var fontTotal  = new Font("Arial", 10, FontStyle.Bold);
            var brush      = Brushes.Black;

            using var center     = new StringFormat { Alignment = StringAlignment.Center };
            using var rightAlign = new StringFormat { Alignment = StringAlignment.Far   };
            using var penThin    = new Pen(Color.Black, 0.5f);
            using var penThick   = new Pen(Color.Black, 1.2f);

            // ── Shop header (centered) ────────────────────────────────────────
            string shopName = DatabaseHelper.ExecuteScalar(
                "SELECT SettingValue FROM Settings WHERE SettingKey='RestaurantName'")?.ToString() ?? "BrariNor";
            // Settings are queried again on every print. A missing row gives a fixed default shop
            // name, and an empty address or phone skips its line below.
            string shopAddr = DatabaseHelper.ExecuteScalar(
                "SELECT SettingValue FROM Settings WHERE SettingKey='Address'")?.ToString() ?? "";
            string shopPhone = DatabaseHelper.ExecuteScalar(
                "SELECT SettingValue FROM Settings WHERE SettingKey='Phone'")?.ToString() ?? "";

            g.DrawString(shopName, fontBus, brush, new RectangleF(x, y, w, 22), center);
            y += 22;
            if (!string.IsNullOrWhiteSpace(shopAddr))
            {
                g.DrawString(shopAddr, fontSub, brush, new RectangleF(x, y, w, 15), center);
                y += 15;
            }
            if (!string.IsNullOrWhiteSpace(shopPhone))
            {
                g.DrawString("Ph: " + shopPhone, fontSub, brush, new RectangleF(x, y, w, 15), center);
                y += 15;
            }

            // ── Thick divider ─────────────────────────────────────────────────
            ThickLine();

            // ── Meta rows ────────────────────────────────────────────────────
            // Colon at 35% of width, value at 38%
            float colX = x + w * 0.35f;
            // With w = 299 the colon sits at 112.65 and values start at 121.62, which leaves valW
            // = 185.38 up to the right margin.
            float valX = x + w * 0.38f;
            float valW = x + w - valX;

            // Draws label, colon and value on one 13-unit row, then moves y down. Values are drawn
            // at a point, so long text does not wrap.
            void MetaRow(string label, string value, Font f = null)
            {
                g.DrawString(label, fontReg, brush, x, y);
                g.DrawString(":",   fontReg, brush, colX, y);
                g.DrawString(value, f ?? fontReg, brush, valX, y);
                y += 13f;
            }

            // The bill number row appears only for a positive number, and it is printed in bold.
            if (_order.BillNumber > 0) MetaRow("Bill#", _order.BillNumber.ToString(), fontBold);
            // Day-month-year with a 12-hour clock and an AM/PM marker, with two spaces between
            // date and time.
            MetaRow("Date",  _order.CreatedAt.ToString("dd-MM-yyyy  hh:mm tt"));
            MetaRow("Order", _order.OrderNumber);
            MetaRow("Type",  _order.OrderType);

            if (!string.IsNullOrEmpty(_order.TableNumber))
                MetaRow("Table", _order.TableNumber);
            if (!string.IsNullOrEmpty(_order.CustomerName))
                MetaRow("Name",  _order.CustomerName);
            if (!string.IsNullOrEmpty(_order.CustomerPhone))
                MetaRow("Phone", _order.CustomerPhone);
            if (!string.IsNullOrEmpty(_order.DeliveryAddress))
            {
                // Address can be long — wrap it
                g.DrawString("Address", fontReg, brush, x, y);
                g.DrawString(":", fontReg, brush, colX, y);
                using var af = new StringFormat();
                // The 26-unit box holds about two lines of 8-point text, and text past it is
                // clipped. y moves down 26 whether the address took one line or two.
                RectangleF ar = new RectangleF(valX, y, valW, 26);
                g.DrawString(_order.DeliveryAddress, fontReg, brush, ar, af);
                y += 26;
            }
            if (!string.IsNullOrEmpty(_order.RiderName))
                MetaRow("Rider", _order.RiderName, fontBold);

            // ── Notes / Special Instructions ──────────────────────────────
            if (!string.IsNullOrWhiteSpace(_order.Notes))
            {
                ThinLine();
                MetaRow("Note", _order.Notes, fontBold);
            }

            // ── Thick divider above items ─────────────────────────────────────
            ThickLine();

            // ── Column headers ────────────────────────────────────────────────
            float cItem  = x;
            // With w = 299, Qty starts at 169.46 and Price at 217.3. The Total column is a fixed
            // 60-wide box starting at cPrice + 20, so its right edge is 297.3.
            float cQty   = x + w * 0.54f;
            float cPrice = x + w * 0.70f;
            g.DrawString("Item",  fontBold, brush, cItem,  y);
            g.DrawString("Qty",   fontBold, brush, cQty,   y);
            g.DrawString("Price", fontBold, brush, cPrice, y);
            g.DrawString("Total", fontBold, brush, new RectangleF(cPrice + 20, y, 60, 13), rightAlign);
            y += 14;

            ThinLine();

            // ── Items ─────────────────────────────────────────────────────────
            foreach (var item in _order.Items)
            {
                string name = item.DisplayName ?? item.ProductName ?? "Item";
                // DisplayName is used first, then ProductName, then a fixed placeholder. Longer
                // names are cut to their first 19 characters.
                if (name.Length > 19) name = name.Substring(0, 19);
                g.DrawString(name,                    fontReg, brush, cItem,       y);
                g.DrawString(item.Quantity.ToString(), fontReg, brush, cQty,        y);
                // N0 drops the decimals with rounding and adds the culture's group separators;
                // under en-US, 1250.40 prints as 1,250.
                g.DrawString(item.UnitPrice.ToString("N0"), fontReg, brush, cPrice, y);
                g.DrawString(item.TotalPrice.ToString("N0"), fontReg, brush,
                             new RectangleF(cPrice + 20, y, 60, 13), rightAlign);
                y += 13;
            }

            // ── Thick divider below items ─────────────────────────────────────
            ThickLine();

            // ── Totals ────────────────────────────────────────────────────────
            void TotalRow(string label, string value, Font f)
            {
                // The label sits at the left margin and the value is right-aligned to the full
                // width, both on the same 13-unit row.
                g.DrawString(label, f, brush, x, y);
                g.DrawString(value, f, brush, new RectangleF(x, y, w, 13), rightAlign);
                y += 13;
            }
            TotalRow("Sub Total:", $"Rs.{_order.SubTotal:N0}", fontReg);
            // Discount and GST rows appear only for positive amounts. The amounts are printed as
            // stored on the order and are not recomputed here.
            if (_order.DiscountAmount > 0)
                TotalRow("Discount:", $"-Rs.{_order.DiscountAmount:N0}", fontReg);
            if (_order.GSTAmount > 0)
                TotalRow($"GST ({_order.GSTPercent}%):", $"Rs.{_order.GSTAmount:N0}", fontReg);
            ThinLine();
            TotalRow("TOTAL:", $"Rs.{_order.TotalAmount:N0}", fontTotal);
            y += 4;

            // Cash / Change — only on direct cash sale print
            if (_cashReceived > 0)
            {
                ThinLine();
                // Change is cash minus total, floored at zero when printed. Cash 1000 on a total
                // of 850 gives 150, while cash 500 gives 0.
                decimal change = _cashReceived - _order.TotalAmount;
                TotalRow("Cash Received:", $"Rs.{_cashReceived:N0}", fontReg);
                TotalRow("Change:", $"Rs.{Math.Max(0, change):N0}", fontBold);
            }

            ThickLine();

            // ── Footer ────────────────────────────────────────────────────────
            // Footer (centered)
            g.DrawString("Thank You! Visit Again",            fontBold, brush,
                         new RectangleF(x, y, w, 15), center);
            y += 16;
            g.DrawString("Please Come Again",                 fontReg,  brush,
                         new RectangleF(x, y, w, 13), center);
            // The 18-unit step after a 13-unit line leaves a small gap before the thin divider.
            y += 18;
            ThinLine();
            g.DrawString("Powered by NorveVik",             fontReg,  brush,
                         new RectangleF(x, y, w, 13), center);
            y += 13;
            g.DrawString("Contact: 0300-0000000",             fontReg,  brush,
                         new RectangleF(x, y, w, 13), center);

            // These local functions can be called before they are declared. Each draws across the
            // full width at the current y and then moves y down: 8 for a thin line, and 2.5 + 7 =
            // 9.5 for the double thick line.
            void ThinLine()
            {
                g.DrawLine(penThin, x, y, x + w, y);
                y += 8;
            }
            void ThickLine()
            {
                g.DrawLine(penThick, x, y, x + w, y);
                y += 2.5f;
                g.DrawLine(penThick, x, y, x + w, y);
                y += 7;
            }
        }
    }
}
