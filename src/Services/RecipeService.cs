/*
 * Reads and writes recipes and their ingredient lines through DatabaseHelper, using one connection
 * per statement. A recipe row is keyed by RecipeId and matched to a product by ProductId plus
 * Size, where an empty size also matches NULL. GetByProduct and GetWithItems assemble a Recipe
 * together with its Items list, but Save never writes Items. A new recipe's returned id is what
 * callers pass to ReplaceItems or AddItem to store ingredient lines in grams.
 */
using JaldaRo.Helpers;
using JaldaRo.Models;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;

namespace JaldaRo.Services
{
    public static class RecipeService
    {
        public static List<Recipe> GetAll()
        {
            var list = new List<Recipe>();
            // Items stay empty here; only GetByProduct and GetWithItems load them.
            var dt   = DatabaseHelper.ExecuteQuery("SELECT * FROM Recipes ORDER BY ProductName, Size");
            foreach (System.Data.DataRow row in dt.Rows)
                list.Add(MapRecipe(row));
            return list;
        }

        public static Recipe? GetByProduct(int productId, string size = "")
        {
            // Normalises the size so null, "" and "  " all mean no size, and " Large " becomes
            // "Large" before matching.
            size = size?.Trim() ?? "";
            // With @sz empty, rows whose Size is NULL or "" match; otherwise only an exact Size
            // match does. There is no ORDER BY, so when several rows match, which one lands in
            // Rows[0] is not fixed.
            var dt = DatabaseHelper.ExecuteQuery(@"
SELECT * FROM Recipes
WHERE ProductId = @pid
  AND ((@sz = '' AND (Size IS NULL OR Size = ''))
       OR Size = @sz)",
                new[] {
                new SqlParameter("@pid", productId),
                new SqlParameter("@sz",  size) });

            if (dt.Rows.Count == 0) return null;
            var recipe = MapRecipe(dt.Rows[0]);
            recipe.Items = GetItems(recipe.RecipeId);
            return recipe;
        }

        public static Recipe? GetWithItems(int recipeId)
        {
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT * FROM Recipes WHERE RecipeId = @id",
                new[] { new SqlParameter("@id", recipeId) });
            if (dt.Rows.Count == 0) return null;
            var recipe = MapRecipe(dt.Rows[0]);
            recipe.Items = GetItems(recipeId);
            return recipe;
        }

        /// <summary>
        /// Lines come back sorted by ItemName. The direct casts throw InvalidCastException if any
        /// of these columns is NULL, so every row needs them filled.
        /// </summary>
        public static List<RecipeItem> GetItems(int recipeId)
        {
            var list = new List<RecipeItem>();
            var dt   = DatabaseHelper.ExecuteQuery(
                "SELECT * FROM RecipeItems WHERE RecipeId = @id ORDER BY ItemName",
                new[] { new SqlParameter("@id", recipeId) });

            foreach (System.Data.DataRow row in dt.Rows)
            {
                list.Add(new RecipeItem
                {
                    RecipeItemId   = (int)row["RecipeItemId"],
                    RecipeId       = (int)row["RecipeId"],
                    KitchenStockId = (int)row["KitchenStockId"],
                    ItemName       = row["ItemName"].ToString()!,
                    QuantityGrams  = (decimal)row["QuantityGrams"],
                });
            }
            return list;
        }

        /// <summary>
        /// A RecipeId of 0 means new: it inserts and returns the identity from SCOPE_IDENTITY in
        /// the same batch. Otherwise it updates name, size and notes and returns the existing id,
        /// leaving ProductId unchanged. A null Notes is stored as NULL, and Items are written in
        /// neither case.
        /// </summary>
        public static int Save(Recipe recipe)
        {
            if (recipe.RecipeId == 0)
            {
                var result = DatabaseHelper.ExecuteScalar(@"
INSERT INTO Recipes (ProductId, ProductName, Size, Notes)
VALUES (@pid, @pn, @sz, @notes);
SELECT CAST(SCOPE_IDENTITY() AS INT);",
                    new[] {
                    new SqlParameter("@pid",   recipe.ProductId),
                    new SqlParameter("@pn",    recipe.ProductName ?? ""),
                    new SqlParameter("@sz",    recipe.Size ?? ""),
                    new SqlParameter("@notes", (object?)recipe.Notes ?? DBNull.Value) });
                return Convert.ToInt32(result);
            }
            else
            {
                DatabaseHelper.ExecuteNonQuery(@"
UPDATE Recipes SET ProductName=@pn, Size=@sz, Notes=@notes
WHERE RecipeId=@id",
                    new[] {
                    new SqlParameter("@pn",    recipe.ProductName ?? ""),
                    new SqlParameter("@sz",    recipe.Size ?? ""),
                    new SqlParameter("@notes", (object?)recipe.Notes ?? DBNull.Value),
                    new SqlParameter("@id",    recipe.RecipeId) });
                return recipe.RecipeId;
            }
        }

        /// <summary>
        /// Removes the ingredient lines before the recipe, so no RecipeItems row is left pointing
        /// at a removed RecipeId.
        /// </summary>
        public static void Delete(int recipeId)
        {
            DatabaseHelper.ExecuteNonQuery(
                "DELETE FROM RecipeItems WHERE RecipeId=@id",
                new[] { new SqlParameter("@id", recipeId) });
            DatabaseHelper.ExecuteNonQuery(
                "DELETE FROM Recipes WHERE RecipeId=@id",
                new[] { new SqlParameter("@id", recipeId) });
        }

        /// <summary>
        /// Inserts one line. The caller sets RecipeId, and QuantityGrams must already be in grams,
        /// for example via KitchenStockItem.ToGrams.
        /// </summary>
        public static void AddItem(RecipeItem item)
        {
            DatabaseHelper.ExecuteNonQuery(@"
INSERT INTO RecipeItems (RecipeId, KitchenStockId, ItemName, QuantityGrams)
VALUES (@rid, @ksId, @name, @qty)",
                new[] {
                new SqlParameter("@rid",  item.RecipeId),
                new SqlParameter("@ksId", item.KitchenStockId),
                new SqlParameter("@name", item.ItemName),
                new SqlParameter("@qty",  item.QuantityGrams) });
        }

        /// <summary>
        /// Changes only the quantity; an unknown id updates no rows and raises no error.
        /// </summary>
        public static void UpdateItem(int recipeItemId, decimal newQuantityGrams)
        {
            DatabaseHelper.ExecuteNonQuery(
                "UPDATE RecipeItems SET QuantityGrams=@qty WHERE RecipeItemId=@id",
                new[] {
                new SqlParameter("@qty", newQuantityGrams),
                new SqlParameter("@id",  recipeItemId) });
        }

        public static void RemoveItem(int recipeItemId)
        {
            DatabaseHelper.ExecuteNonQuery(
                "DELETE FROM RecipeItems WHERE RecipeItemId=@id",
                new[] { new SqlParameter("@id", recipeItemId) });
        }

        // ── Replace all items in a recipe ─────────────────────────────────────
        public static void ReplaceItems(int recipeId, List<RecipeItem> items)
        {
            // The delete and the inserts commit together, so a failed insert keeps the old items.
            using var scope = new System.Transactions.TransactionScope();
            // Each statement opens its own connection, which enlists in the ambient transaction.
            // An empty list leaves the recipe with no items.
            DatabaseHelper.ExecuteNonQuery(
                "DELETE FROM RecipeItems WHERE RecipeId=@id",
                new[] { new SqlParameter("@id", recipeId) });
            foreach (var item in items)
            {
                // Overwrites each item's RecipeId so lines taken from another recipe land on this
                // one, which changes the caller's objects.
                item.RecipeId = recipeId;
                AddItem(item);
            }
            // Without this call, disposing the scope at method end rolls back both the delete and
            // the inserts.
            scope.Complete();
        }

        /// <summary>
        /// Uses the same size rule as GetByProduct but only counts matches, so it returns true when
        /// at least one row exists.
        /// </summary>
        public static bool Exists(int productId, string size = "")
        {
            size = size?.Trim() ?? "";
            var result = DatabaseHelper.ExecuteScalar(@"
SELECT COUNT(1) FROM Recipes
WHERE ProductId=@pid
  AND ((@sz='' AND (Size IS NULL OR Size='')) OR Size=@sz)",
                new[] {
                new SqlParameter("@pid", productId),
                new SqlParameter("@sz",  size) });
            return Convert.ToInt32(result) > 0;
        }

        /// <summary>
        /// NULL Size and Notes become "", so DisplayName and callers never see null. RecipeId,
        /// ProductId and CreatedAt are cast directly and throw on NULL.
        /// </summary>
        private static Recipe MapRecipe(System.Data.DataRow r) => new Recipe
        {
            RecipeId    = (int)r["RecipeId"],
            ProductId   = (int)r["ProductId"],
            ProductName = r["ProductName"].ToString()!,
            Size        = r["Size"] == DBNull.Value ? "" : r["Size"].ToString()!,
            Notes       = r["Notes"] == DBNull.Value ? "" : r["Notes"].ToString()!,
            CreatedAt   = (DateTime)r["CreatedAt"],
        };
    }
}
