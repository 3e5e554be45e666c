/*
 * Checks how order statuses are classed: Running, empty and null all count as active orders, and
 * only Completed counts as an accepted sale. The display text shows Running for the empty and null
 * cases.
 */
using JaldaRo.Models;
using JaldaRo.Services;

namespace JaldaRo.Tests;

public class OrderStatusMapperTests
{
    [Fact]
    public void RunningAndEmptyStatusesAreActiveAndOnlyCompletedCountsAsSales()
    {
        var statuses = new[] { "Running", "", null, "Completed", "Cancelled" };
        var orders = statuses.Select(s => new Order { OrderStatus = s!, OrderType = "Takeaway" }).ToList();

        Assert.Equal(new[] { true, true, true, false, false }, orders.Select(OrderStatusMapper.IsActiveOrder));
        Assert.Equal(new[] { false, false, false, true, false }, orders.Select(OrderStatusMapper.IsAcceptedCompleted));
        Assert.Equal(new[] { "Running", "Running", "Running", "Completed", "Cancelled" },
            orders.Select(o => OrderStatusMapper.ToDisplay(o.OrderStatus, o.OrderType, ReceiptPromptMode.Get())));
    }
}
