using System;
using JaldaRo.Models;

namespace JaldaRo.Services
{
    /// <summary>
    /// Status rules for the order lists. An empty status counts as Running, as in
    /// OrderService.GetRunningOrders.
    /// </summary>
    public static class OrderStatusMapper
    {
        public static string ToDisplay(string? status, string? orderType, string receiptPromptMode)
            => Status(status);

        public static bool IsActiveOrder(Order order)
            => string.Equals(Status(order.OrderStatus), "Running", StringComparison.OrdinalIgnoreCase);

        public static bool IsAcceptedCompleted(Order order)
            => string.Equals(order.OrderStatus, "Completed", StringComparison.OrdinalIgnoreCase);

        private static string Status(string? status) => string.IsNullOrWhiteSpace(status) ? "Running" : status;
    }

    /// <summary>
    /// The receipt prompt mode OrdersWindow hands to the mapper; the program has one mode.
    /// </summary>
    public static class ReceiptPromptMode
    {
        public const string Default = "Default";

        public static string Get() => Default;
    }
}
