using System.Collections.Generic;
using System.Data;
using JaldaRo.Helpers;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Services
{
    public class Addon
    {
        public int AddonId { get; set; }
        public string AddonName { get; set; } = "";
        public decimal Price { get; set; }
        public bool IsActive { get; set; } = true;
        public string PriceFmt => $"Rs. {Price:N0}";
    }

    public static class AddonService
    {
        public static List<Addon> GetAll()
        {
            var dt = DatabaseHelper.ExecuteQuery("SELECT * FROM ProductAddons ORDER BY AddonName");
            var l = new List<Addon>();
            foreach (DataRow r in dt.Rows) l.Add(Map(r));
            return l;
        }

        public static List<Addon> GetActive()
        {
            var dt = DatabaseHelper.ExecuteQuery("SELECT * FROM ProductAddons WHERE IsActive=1 ORDER BY AddonName");
            var l = new List<Addon>();
            foreach (DataRow r in dt.Rows) l.Add(Map(r));
            return l;
        }

        public static void Save(Addon addon)
        {
            if (addon.AddonId == 0)
                DatabaseHelper.ExecuteNonQuery(@"
                    INSERT INTO ProductAddons (AddonName, Price, IsActive)
                    VALUES (@name, @price, 1)",
                    new SqlParameter("@name", addon.AddonName),
                    new SqlParameter("@price", addon.Price));
            else
                DatabaseHelper.ExecuteNonQuery(@"
                    UPDATE ProductAddons SET AddonName=@name, Price=@price
                    WHERE AddonId=@id",
                    new SqlParameter("@name", addon.AddonName),
                    new SqlParameter("@price", addon.Price),
                    new SqlParameter("@id", addon.AddonId));
        }

        public static void ToggleActive(int addonId)
            => DatabaseHelper.ExecuteNonQuery(
                "UPDATE ProductAddons SET IsActive = CASE WHEN IsActive=1 THEN 0 ELSE 1 END WHERE AddonId=@id",
                new SqlParameter("@id", addonId));

        public static void Delete(int addonId)
            => DatabaseHelper.ExecuteNonQuery(
                "DELETE FROM ProductAddons WHERE AddonId=@id",
                new SqlParameter("@id", addonId));

        private static Addon Map(DataRow r) => new()
        {
            AddonId = (int)r["AddonId"],
            AddonName = r["AddonName"].ToString()!,
            Price = (decimal)r["Price"],
            IsActive = (bool)r["IsActive"]
        };
    }
}
