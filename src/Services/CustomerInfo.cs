using System;
namespace JaldaRo.Services
{
    public class CustomerInfo
    {
        public int CustomerId { get; set; }
        public string Name { get; set; } = null!;
        public string? Phone { get; set; }
        public string? Address { get; set; }
        public int TotalOrders { get; set; }
        public decimal TotalSpent { get; set; }
        public DateTime CreatedAt { get; set; }
        public string TotalSpentFmt => $"Rs. {TotalSpent:N0}";
        public string CreatedAtFmt => CreatedAt.ToString("dd-MM-yyyy");
    }
}
