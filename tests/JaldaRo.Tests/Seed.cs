/*
 * Inserts menu categories, products and dining tables with fixed defaults, returning each new
 * row's identity. Nulls go in as DBNull.Value, because a parameter whose value is null is not sent
 * at all.
 */
using JaldaRo.Helpers;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Tests;

/// <summary>Menu rows as AdminWindow adds them.</summary>
internal static class Seed
{
    public static int Category(string name, int? parentId = null) => Insert(
        "INSERT INTO Categories (CategoryName, ParentCategoryId, IsActive) VALUES (@n, @p, 1)",
        new SqlParameter("@n", name), new SqlParameter("@p", (object?)parentId ?? DBNull.Value));

    public static int Product(int categoryId, string name, string? size, decimal price) => Insert(@"
INSERT INTO Products (CategoryId,ProductName,Size,Price,Stock,Description,StockAlert,IsActive)
VALUES (@cid,@pn,@sz,@pr,0,'',5,1)",
        new SqlParameter("@cid", categoryId), new SqlParameter("@pn", name),
        new SqlParameter("@sz", (object?)size ?? DBNull.Value), new SqlParameter("@pr", price));

    public static int Table(string number) => Insert(
        "INSERT INTO DiningTables (TableNumber, IsOccupied) VALUES (@n, 0)", new SqlParameter("@n", number));

    /// <summary>
    /// Appending SCOPE_IDENTITY in the same batch returns the id made by this insert. It is cast to
    /// int because SCOPE_IDENTITY on its own returns a decimal.
    /// </summary>
    private static int Insert(string sql, params SqlParameter[] prms) =>
        (int)DatabaseHelper.ExecuteScalar(sql + "; SELECT CAST(SCOPE_IDENTITY() AS INT);", prms)!;
}
