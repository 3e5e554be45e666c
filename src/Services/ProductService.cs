/*
 * Reads categories and products into model lists and writes single-column stock and price updates.
 * Each read runs one query and maps every DataRow to a new object, with no caching, so every call
 * reflects the database at that moment. GetCategories, GetProductsByCategory and
 * GetDistinctProducts return only rows with IsActive=1. GetAllProducts also returns inactive
 * products and fills IsActive.
 */
using JaldaRo.Helpers;
using JaldaRo.Models;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Services
{
    public static class ProductService
    {
        public static List<Category> GetCategories()
        {
            var list = new List<Category>();
            // There is no parent filter, so subcategories are listed alongside top-level
            // categories, in CategoryId order.
            var dt = DatabaseHelper.ExecuteQuery(@"SELECT CategoryId, CategoryName FROM Categories WHERE IsActive=1 ORDER BY CategoryId");
            foreach (DataRow row in dt.Rows)
                list.Add(new Category { CategoryId = (int)row["CategoryId"], CategoryName = row["CategoryName"].ToString() });
            return list;
        }

        public static List<Product> GetProductsByCategory(int categoryId)
        {
            var list = new List<Product>();
            // The inner join drops any product whose CategoryId has no Categories row. Ordering by
            // name and then size keeps each product's sizes next to each other.
            var dt = DatabaseHelper.ExecuteQuery(@"
                SELECT p.ProductId, p.ProductName, p.Size, p.Price, p.Stock,
                       p.StockAlert, c.CategoryName
                FROM Products p
                JOIN Categories c ON p.CategoryId = c.CategoryId
                WHERE p.CategoryId = @cid AND p.IsActive = 1
                ORDER BY p.ProductName, p.Size",
                new SqlParameter("@cid", categoryId));
            foreach (DataRow row in dt.Rows)
                list.Add(new Product
                {
                    ProductId    = (int)row["ProductId"],
                    ProductName  = row["ProductName"].ToString(),
                    Size         = row["Size"] == System.DBNull.Value ? null : row["Size"].ToString(),
                    Price        = (decimal)row["Price"],
                    Stock        = (int)row["Stock"],
                    StockAlert   = row.Table.Columns.Contains("StockAlert") && row["StockAlert"] != System.DBNull.Value ? (int)row["StockAlert"] : 5,
                    CategoryName = row["CategoryName"].ToString()
                });
            return list;
        }

        // Returns one representative row per product name (for quick actions)
        public static List<Product> GetDistinctProducts()
        {
            var list = new List<Product>();
            // Grouping by name folds every size of a product into one row. The two MIN values are
            // taken separately: "Tea" rows (ProductId 10, CategoryId 3) and (7, 5) yield ProductId
            // 7 with CategoryId 3, a pair that no single row has.
            var dt = DatabaseHelper.ExecuteQuery(@"
                SELECT MIN(p.ProductId) AS ProductId, p.ProductName, MIN(p.CategoryId) AS CategoryId
                FROM Products p
                WHERE p.IsActive = 1
                GROUP BY p.ProductName
                ORDER BY p.ProductName");
            foreach (DataRow row in dt.Rows)
                list.Add(new Product
                {
                    ProductId   = (int)row["ProductId"],
                    ProductName = row["ProductName"].ToString(),
                    CategoryId  = (int)row["CategoryId"]
                });
            return list;
        }

        public static List<Product> GetAllProducts()
        {
            var list = new List<Product>();
            // Inactive products are included here. Rows are sorted by category name and then
            // product name, with no size order.
            var dt = DatabaseHelper.ExecuteQuery(@"
                SELECT p.ProductId, p.CategoryId, p.ProductName, p.Size,
                       p.Price, p.Stock, p.StockAlert, p.IsActive, c.CategoryName
                FROM Products p
                JOIN Categories c ON p.CategoryId = c.CategoryId
                ORDER BY c.CategoryName, p.ProductName");
            foreach (DataRow row in dt.Rows)
                list.Add(new Product
                {
                    ProductId    = (int)row["ProductId"],
                    CategoryId   = (int)row["CategoryId"],
                    ProductName  = row["ProductName"].ToString(),
                    Size         = row["Size"] == System.DBNull.Value ? null : row["Size"].ToString(),
                    Price        = (decimal)row["Price"],
                    Stock        = (int)row["Stock"],
                    StockAlert   = row.Table.Columns.Contains("StockAlert") && row["StockAlert"] != System.DBNull.Value ? (int)row["StockAlert"] : 5,
                    IsActive     = (bool)row["IsActive"],
                    CategoryName = row["CategoryName"].ToString()
                });
            return list;
        }

        public static void UpdateStock(int productId, int newStock)
        {
            // Writes an absolute value, not a change, so the caller works out the new stock. An id
            // that matches no row changes nothing.
            DatabaseHelper.ExecuteNonQuery(
                "UPDATE Products SET Stock=@s WHERE ProductId=@id",
                new SqlParameter("@s", newStock),
                new SqlParameter("@id", productId));
        }

        public static void UpdatePrice(int productId, decimal newPrice)
        {
            // Same single-row overwrite as UpdateStock, applied to Price.
            DatabaseHelper.ExecuteNonQuery(
                "UPDATE Products SET Price=@p WHERE ProductId=@id",
                new SqlParameter("@p", newPrice),
                new SqlParameter("@id", productId));
        }
    }
}
