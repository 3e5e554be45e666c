/*
 * Lists the orders OrderService reports as running, lets the user filter them by order type and
 * see one order's items, and acts on the selected order. LoadRunningOrders caches the fetched list
 * and ApplyFilter rebuilds the grid from that cache, so a filter change needs no new fetch, while
 * refresh, close and cancel fetch again. Choosing a row raises the selection handler, which loads
 * that order's items into the second grid. Edit, close and cancel reach back into the owning
 * MainWindow, either handing it the order or asking it to reload its tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JaldaRo.Helpers;
using JaldaRo.Models;
using JaldaRo.Services;

namespace JaldaRo.Views
{
    public partial class RunningOrdersWindow : Window
    {
        /// <summary>
        /// The window that opened this one; edit passes the order to it, and close and cancel ask
        /// it to reload its tables.
        /// </summary>
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Last fetched running orders, which every filter change works from.
        /// </summary>
        private List<Order> _allRunningOrders = new();
        /// <summary>
        /// Tag text of the last filter button pressed; All means no type filter.
        /// </summary>
        private string _activeFilter = "All";

        public RunningOrdersWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            _mainWindow = mainWindow;
            // Making the main window the Owner keeps this window in front of it and minimizes the
            // two together.
            this.Owner = mainWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadRunningOrders();
        }

        private void LoadRunningOrders()
        {
            _allRunningOrders = OrderService.GetRunningOrders();
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            // Every button is first painted inactive grey, then the case for the active filter
            // repaints its own button in the highlight colour.
            ResetFilterButtons();

            var filtered = _allRunningOrders;
            switch (_activeFilter)
            {
                case "Takeaway":
                    BtnFilterTakeaway.Background = new SolidColorBrush(Color.FromRgb(233, 69, 96));
                    filtered = filtered.Where(o => string.Equals(o.OrderType, "Takeaway", StringComparison.OrdinalIgnoreCase)).ToList();
                    break;
                case "Delivery":
                    BtnFilterDelivery.Background = new SolidColorBrush(Color.FromRgb(233, 69, 96));
                    filtered = filtered.Where(o => string.Equals(o.OrderType, "Delivery", StringComparison.OrdinalIgnoreCase)).ToList();
                    break;
                case "Dine-In":
                    BtnFilterDineIn.Background = new SolidColorBrush(Color.FromRgb(233, 69, 96));
                    filtered = filtered.Where(o => string.Equals(o.OrderType, "Dine-In", StringComparison.OrdinalIgnoreCase)).ToList();
                    break;
                // Any other tag value lights the All button yet still filters by that value,
                // ignoring case; only All itself shows every order.
                default:
                    BtnFilterAll.Background = new SolidColorBrush(Color.FromRgb(233, 69, 96));
                    if (_activeFilter != "All")
                        filtered = filtered.Where(o => string.Equals(o.OrderType, _activeFilter, StringComparison.OrdinalIgnoreCase)).ToList();
                    break;
            }

            // ItemsCount calls GetOrderItems once per order and sums the quantities, so an order
            // with 2 of one item and 3 of another shows 5. A blank status shows as Running, and
            // rows are sorted newest first.
            var rows = filtered
                .Select(o => new RunningOrderRow
                {
                    OrderId = o.OrderId,
                    OrderNumber = o.OrderNumber ?? "",
                    OrderType = o.OrderType ?? "",
                    TableNumber = o.TableNumber ?? "",
                    CustomerName = o.CustomerName ?? "",
                    ItemsCount = OrderService.GetOrderItems(o.OrderId).Sum(x => x.Quantity),
                    TotalAmount = o.TotalAmount,
                    TotalText = $"Rs. {o.TotalAmount:N0}",
                    Status = string.IsNullOrWhiteSpace(o.OrderStatus) ? "Running" : o.OrderStatus,
                    TimeText = o.CreatedAt.ToString("hh:mm tt"),
                    SourceOrder = o
                })
                .OrderByDescending(x => x.SourceOrder.CreatedAt)
                .ToList();

            DgOrders.ItemsSource = rows;
            // Selecting the first row raises the selection handler, which fills the items grid;
            // with no rows the items grid is emptied directly.
            if (rows.Count > 0)
                DgOrders.SelectedIndex = 0;
            else
                DgItems.ItemsSource = null;
        }

        private void ResetFilterButtons()
        {
            var inactiveBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81));
            BtnFilterAll.Background = inactiveBrush;
            BtnFilterTakeaway.Background = inactiveBrush;
            BtnFilterDelivery.Background = inactiveBrush;
            BtnFilterDineIn.Background = inactiveBrush;
        }

        /// <summary>
        /// Returns null when nothing is selected, and each button handler checks for that first.
        /// </summary>
        private RunningOrderRow? GetSelectedRow()
        {
            return DgOrders.SelectedItem as RunningOrderRow;
        }

        private void LoadSelectedOrderItems()
        {
            var selected = GetSelectedRow();
            if (selected == null)
            {
                DgItems.ItemsSource = null;
                return;
            }

            // Items with a size show it in brackets, so a Large pizza appears as Pizza (Large).
            var items = OrderService.GetOrderItems(selected.OrderId)
                .Select(i => new OrderItemRow
                {
                    DisplayName = string.IsNullOrWhiteSpace(i.Size) ? i.ProductName : $"{i.ProductName} ({i.Size})",
                    Quantity = i.Quantity,
                    PriceText = $"Rs. {i.UnitPrice:N0}",
                    TotalText = $"Rs. {i.TotalPrice:N0}"
                })
                .ToList();

            DgItems.ItemsSource = items;
        }

        private void DgOrders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadSelectedOrderItems();
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadRunningOrders();
        }

        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                // Each filter button carries its filter name in Tag; a button with no Tag falls
                // back to All.
                _activeFilter = btn.Tag?.ToString() ?? "All";
                ApplyFilter();
            }
        }

        private void BtnEditSelected_Click(object sender, RoutedEventArgs e)
        {
            var selected = GetSelectedRow();
            if (selected == null)
            {
                MessageBox.Show("Please select an order first.", "TS POS", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var order = selected.SourceOrder;
            var items = OrderService.GetOrderItems(order.OrderId);
            // The main window gets the id, items, discount and type, and a missing type is taken
            // as Takeaway; this window then closes.
            _mainWindow.LoadOrderForEdit(order.OrderId, items, order.DiscountAmount, order.OrderType ?? "Takeaway");
            this.Close();
        }

        private void BtnKitchenSlip_Click(object sender, RoutedEventArgs e)
        {
            var selected = GetSelectedRow();
            if (selected == null)
            {
                MessageBox.Show("Please select an order first.", "TS POS", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var order = selected.SourceOrder;
            var items = OrderService.GetOrderItems(order.OrderId);
            // Only the table number and order type come from the order; the last two arguments are
            // passed empty.
            MainWindow.PrintKitchenSlip(items, order.TableNumber ?? "", order.OrderType ?? "", "", "");
        }

        private void BtnReprintBill_Click(object sender, RoutedEventArgs e)
        {
            var selected = GetSelectedRow();
            if (selected == null)
            {
                MessageBox.Show("Please select an order first.", "TS POS", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var order = selected.SourceOrder;
            // The fetched items are stored on the cached Order so that PrintReceipt gets the order
            // together with its lines.
            order.Items = OrderService.GetOrderItems(order.OrderId);
            ReceiptService.PrintReceipt(order);
        }

        private void BtnCloseOrder_Click(object sender, RoutedEventArgs e)
        {
            var selected = GetSelectedRow();
            if (selected == null)
            {
                MessageBox.Show("Please select an order first.", "TS POS", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var confirm = MessageBox.Show($"Close order {selected.OrderNumber}?\nThis will complete the order and remove it from Running Orders.",
                "Close Order", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirm != MessageBoxResult.Yes) return;

            try
            {
                // The order is closed first, then the main window reloads its tables and this list
                // is fetched again, so both views show the change.
                OrderService.CloseOrder(selected.OrderId);
                _mainWindow.LoadTables();
                LoadRunningOrders();

                MessageBox.Show("Order completed successfully.", "TS POS",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "TS POS",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancelOrder_Click(object sender, RoutedEventArgs e)
        {
            var selected = GetSelectedRow();
            if (selected == null)
            {
                MessageBox.Show("Please select an order first.", "TS POS", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Get cancellation reason
            var dialog = new CancelReasonDialog(selected.OrderNumber) { Owner = this };
            dialog.ShowDialog();
            // An empty or whitespace reason stops the cancel with nothing changed.
            if (string.IsNullOrWhiteSpace(dialog.SelectedReason)) return;

            try
            {
                // The current user's name is recorded as the one who cancelled, or Unknown when no
                // one is signed in.
                string cancelledBy = AuthService.CurrentUser?.Username ?? "Unknown";
                OrderService.CancelOrder(selected.OrderId,
                    dialog.SelectedReason, cancelledBy);
                _mainWindow.LoadTables();
                LoadRunningOrders();

                MessageBox.Show("Order cancelled.", "TS POS", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "TS POS", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    /// <summary>
    /// Grid row for one running order; SourceOrder keeps the full Order so the action buttons can
    /// use fields the grid does not show, such as the discount.
    /// </summary>
    public class RunningOrderRow
    {
        public int OrderId { get; set; }
        public int ItemsCount { get; set; }
        public decimal TotalAmount { get; set; }
        public string OrderNumber { get; set; } = "";
        public string OrderType { get; set; } = "";
        public string TableNumber { get; set; } = "";
        public string CustomerName { get; set; } = "";
        public string TotalText { get; set; } = "";
        public string Status { get; set; } = "";
        public string TimeText { get; set; } = "";
        public Order SourceOrder { get; set; } = new();
    }

    /// <summary>
    /// Grid row for one item of the selected order, with prices already formatted as Rs. text.
    /// </summary>
    public class OrderItemRow
    {
        public int Quantity { get; set; }
        public string DisplayName { get; set; } = "";
        public string PriceText { get; set; } = "";
        public string TotalText { get; set; } = "";
    }
}
