/*
 * Shows the orders in a date range, optionally filtered by status, lists the items of the selected
 * order, and reprints its receipt. Window_Loaded sets both pickers to today, applies the status
 * passed to the constructor and calls LoadOrders. LoadOrders rebuilds the orders grid and selects
 * its first row. That raises DgOrders_SelectionChanged, which fills the items grid through
 * LoadSelectedItems. The running-order count and completed-sales total are computed over every
 * order in the range, ignoring the status filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JaldaRo.Helpers;
using JaldaRo.Models;
using JaldaRo.Services;

namespace JaldaRo.Views
{
    public partial class OrdersWindow : Window
    {
        /// <summary>
        /// Used only once, in Window_Loaded, to preselect the status combo.
        /// </summary>
        private readonly string _initialStatus;
        /// <summary>
        /// All orders in the date range before the status filter; the summary figures read this
        /// list.
        /// </summary>
        private List<Order> _orders = new List<Order>();

        public OrdersWindow(string initialStatus = "All")
        {
            InitializeComponent();
            _initialStatus = initialStatus;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DpFrom.SelectedDate = DateTime.Today;
            DpTo.SelectedDate = DateTime.Today;

            // Picks the combo item whose text matches case-insensitively. If none matches, the
            // selection is left as it was.
            if (!string.IsNullOrEmpty(_initialStatus) && _initialStatus != "All")
            {
                foreach (ComboBoxItem item in CbStatus.Items)
                {
                    if (string.Equals(item.Content?.ToString(), _initialStatus, StringComparison.OrdinalIgnoreCase))
                    {
                        CbStatus.SelectedItem = item;
                        break;
                    }
                }
            }
            else if (CbStatus.Items.Count > 0)
            {
                CbStatus.SelectedIndex = 0;
            }

            LoadOrders();
        }

        private void LoadOrders()
        {
            try
            {
                // .Date drops the time part; an empty picker falls back to today.
                DateTime from = DpFrom.SelectedDate?.Date ?? DateTime.Today;
                DateTime to = DpTo.SelectedDate?.Date ?? DateTime.Today;
                // With no item selected the filter is "All", so every order is shown.
                string status = (CbStatus.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "All";

                _orders = OrderService.GetOrdersByDateRange(from, to)
                    .OrderByDescending(o => o.CreatedAt)
                    .ToList();

                IEnumerable<Order> query = _orders;

                // Compares the raw OrderStatus, not the mapped display text, case-insensitively.
                if (!string.Equals(status, "All", StringComparison.OrdinalIgnoreCase))
                    query = query.Where(o => string.Equals(o.OrderStatus, status, StringComparison.OrdinalIgnoreCase));

                var rows = query.Select(o =>
                {
                    // One item query per order, used only to total quantities. For example, lines
                    // of quantity 2 and 3 give an ItemsCount of 5.
                    var items = OrderService.GetOrderItems(o.OrderId);

                    return new OrdersHistoryRow
                    {
                        OrderId = o.OrderId,
                        OrderNumber = o.OrderNumber ?? "",
                        OrderType = o.OrderType ?? "",
                        TableNumber = o.TableNumber ?? "",
                        CustomerName = o.CustomerName ?? "",
                        ItemsCount = items.Sum(i => i.Quantity),
                        TotalAmount = o.TotalAmount,
                        TotalText = $"Rs. {o.TotalAmount:N0}",
                        Status = OrderStatusMapper.ToDisplay(o.OrderStatus, o.OrderType, ReceiptPromptMode.Get()),
                        TimeText = o.CreatedAt.ToString("dd-MMM-yyyy hh:mm tt"),
                        SourceOrder = o
                    };
                })
                .OrderByDescending(x => x.SourceOrder.CreatedAt)
                .ToList();
                DgOrders.ItemsSource = rows;
                TxtOrdersCount.Text = rows.Count.ToString();

                // Counted over all orders in the range, so changing the status filter does not
                // change this figure.
                TxtRunningCount.Text = _orders.Count(OrderStatusMapper.IsActiveOrder).ToString();

                decimal completedSales = _orders
                    .Where(OrderStatusMapper.IsAcceptedCompleted)
                    .Sum(x => x.TotalAmount);

                TxtCompletedSales.Text = $"Rs. {completedSales:N0}";

                // Selecting row 0 triggers SelectionChanged, which loads that order's items. With
                // no rows, the items grid is cleared here directly.
                if (rows.Count > 0)
                    DgOrders.SelectedIndex = 0;
                else
                    DgItems.ItemsSource = null;
            }
            catch (Exception ex)
            {
                // On failure the grids keep whatever they showed before.
                MessageBox.Show("Error loading orders: " + ex.Message, "TS POS", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private OrdersHistoryRow? GetSelectedRow()
        {
            // Null when nothing is selected or the selected item is not a history row.
            return DgOrders.SelectedItem as OrdersHistoryRow;
        }

        private void LoadSelectedItems()
        {
            try
            {
                var row = GetSelectedRow();

                if (row == null)
                {
                    DgItems.ItemsSource = null;
                    return;
                }

                // Items are fetched again for the selected order. A blank size shows the name
                // alone; a size of "Large" turns "Tea" into "Tea (Large)".
                var items = OrderService.GetOrderItems(row.OrderId)
                    .Select(i => new OrdersHistoryItemRow
                    {
                        DisplayName = string.IsNullOrWhiteSpace(i.Size)
                            ? i.ProductName
                            : $"{i.ProductName} ({i.Size})",
                        Quantity = i.Quantity,
                        PriceText = $"Rs. {i.UnitPrice:N0}",
                        TotalText = $"Rs. {i.TotalPrice:N0}"
                    })
                    .ToList();

                DgItems.ItemsSource = items;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading order items: " + ex.Message, "TS POS", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DgOrders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadSelectedItems();
        }

        /// <summary>
        /// Search and Refresh both reload with the current pickers and status.
        /// </summary>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            LoadOrders();
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadOrders();
        }

        private void BtnReprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var row = GetSelectedRow();

                if (row == null)
                {
                    MessageBox.Show("Please select an order first.", "TS POS", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Loads the items onto the order before printing, so the receipt has its lines.
                row.SourceOrder.Items = OrderService.GetOrderItems(row.SourceOrder.OrderId);
                ReceiptService.PrintReceipt(row.SourceOrder);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reprinting bill: " + ex.Message, "TS POS", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
