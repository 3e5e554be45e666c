/*
 * Runs the kitchen screen: ingredient stock kept in grams, recipes that list grams of stock per
 * product and size, transfers from main inventory into kitchen stock, wastage logs, and an
 * ingredient usage report built from orders. Each handler checks the form, calls the matching
 * service, then reloads the affected grids. LoadComboBoxes runs again after every stock change so
 * the ingredient, wastage and transfer pickers show current items. The two selected-id fields hold
 * which stock item or recipe the edit buttons act on, with 0 meaning none. The usage report keeps
 * its per-product rows in the ingredient grid's Tag so that a selection there can filter the
 * drill-down grid without another query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JaldaRo.Helpers;
using JaldaRo.Models;
using JaldaRo.Services;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Views
{
    public partial class KitchenWindow : Window
    {
        /// <summary>
        /// Kitchen stock row being edited; 0 when no row is picked, and delete refuses to run then.
        /// Save passes it through unchanged as KitchenStockId.
        /// </summary>
        private int _selectedStockId;
        /// <summary>
        /// Recipe whose ingredients are shown; 0 when none, which blocks delete, add ingredient and
        /// reselection in LoadRecipes.
        /// </summary>
        private int _selectedRecipeId;
        /// <summary>
        /// Ingredient totals from the last successful LoadUsage, sorted by grams, largest first.
        /// </summary>
        private List<IngredientUsageRow> _usageRows = new List<IngredientUsageRow>();

        public KitchenWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Grids load before the pickers; the usage report comes last because it reads the date
            // pickers set just below.
            LoadStock();
            LoadRecipes();
            LoadTransfers();
            LoadWastage();
            LoadComboBoxes();
            // Default report range is the first of the current month to today, e.g. on 15 March it
            // is 1 March to 15 March.
            DpUsageFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            DpUsageTo.SelectedDate = DateTime.Today;
            LoadUsage();
        }

        // ===== PLACEHOLDER HELPERS =====
        private void Placeholder_GotFocus(object sender, RoutedEventArgs e)
        {
            // A box's Tag holds its hint text; text equal to the hint means the hint is showing,
            // so it is cleared and drawn white for typing.
            if (sender is TextBox tb && tb.Text == tb.Tag?.ToString())
            {
                tb.Text = "";
                tb.Foreground = Brushes.White;
            }
        }

        private void Placeholder_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty or whitespace-only text brings the hint back in grey, which GetText then
            // treats as no input.
            if (sender is TextBox tb && string.IsNullOrWhiteSpace(tb.Text))
            {
                tb.Text = tb.Tag?.ToString() ?? "";
                tb.Foreground = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString("#9ca3af"));
            }
        }

        /// <summary>
        /// Returns "" while the hint is showing, so hint text is never parsed as a quantity or
        /// saved as notes.
        /// </summary>
        private string GetText(TextBox tb)
            => tb.Text == tb.Tag?.ToString() ? "" : tb.Text.Trim();

        /// <summary>
        /// Puts a box back to its grey hint after a successful submit.
        /// </summary>
        private void ResetField(TextBox tb)
        {
            tb.Text = tb.Tag?.ToString() ?? "";
            tb.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#9ca3af"));
        }

        // ===== UNIT HELPERS =====
        private string GetUnit(ComboBox cb)
            => (cb.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "g";

        // ===== COMBO BOXES =====
        private void LoadComboBoxes()
        {
            // One list instance feeds three pickers, since ingredients, wastage and transfer
            // targets all come from kitchen stock.
            var kitchenStock = KitchenService.GetAllStock();
            CbIngredient.ItemsSource = kitchenStock;
            CbWastageItem.ItemsSource = kitchenStock;
            CbTransferTo.ItemsSource = kitchenStock;

            // Transfer sources come from the main inventory, not kitchen stock.
            var mainInventory = InventoryService.GetAll();
            CbTransferFrom.ItemsSource = mainInventory;

            var products = ProductService.GetDistinctProducts();
            CbRecipeProduct.ItemsSource = products;
        }

        // ===== STOCK =====
        private void LoadStock()
        {
            var items = KitchenService.GetAllStock();
            DgStock.ItemsSource = items;
            TxtStockTotal.Text = items.Count.ToString();
            // Status strings must match exactly, so any other spelling counts in neither tile.
            TxtStockLow.Text = items.Count(s => s.StockStatus == "LOW STOCK").ToString();
            TxtStockOut.Text = items.Count(s => s.StockStatus == "OUT OF STOCK").ToString();
            // Sums each item's StockValue and formats it with no decimals, e.g. 12345.6 shows as
            // "Rs. 12,346".
            TxtStockValue.Text = $"Rs. {items.Sum(s => s.StockValue):N0}";
        }

        private void DgStock_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection is cleared the pattern fails and the form keeps its current text.
            if (DgStock.SelectedItem is KitchenStockItem s)
            {
                _selectedStockId = s.KitchenStockId;
                TxtStockName.Text = s.ItemName;

                // Quantity — convert grams to best unit
                if (s.QuantityGrams >= 1000)
                {
                    // Stored grams are shown in the larger fitting unit: 2500 g shows as 2.500
                    // with kg (index 0), while 750 g shows as 750 with g (index 1).
                    TxtStockQty.Text = (s.QuantityGrams / 1000m).ToString("N3");
                    CbStockUnit.SelectedIndex = 0; // kg
                }
                else
                {
                    TxtStockQty.Text = s.QuantityGrams.ToString("N0");
                    CbStockUnit.SelectedIndex = 1; // g
                }

                // Min quantity
                if (s.MinQuantityGrams >= 1000)
                {
                    TxtStockMin.Text = (s.MinQuantityGrams / 1000m).ToString("N3");
                    CbStockMinUnit.SelectedIndex = 0; // kg
                }
                else
                {
                    TxtStockMin.Text = s.MinQuantityGrams.ToString("N0");
                    CbStockMinUnit.SelectedIndex = 1; // g
                }

                // Cost stays per kilogram whatever unit the quantity is shown in.
                TxtStockCost.Text = s.CostPerKg.ToString("N2");
            }
        }

        private void BtnSaveStock_Click(object sender, RoutedEventArgs e)
        {
            string name = TxtStockName.Text.Trim();
            if (string.IsNullOrWhiteSpace(name))
            { MessageBox.Show("Enter item name.", "Kitchen Stock"); return; }

            // Failed parses leave the value at 0, so a blank quantity, minimum or cost is saved as
            // zero.
            decimal.TryParse(TxtStockQty.Text, out decimal qty);
            decimal.TryParse(TxtStockMin.Text, out decimal minQty);
            decimal.TryParse(TxtStockCost.Text, out decimal cost);

            // Quantities go to ToGrams with the picked unit's text, which GetUnit gives as "g"
            // when no unit is selected.
            KitchenService.SaveStock(new KitchenStockItem
            {
                KitchenStockId = _selectedStockId,
                ItemName = name,
                QuantityGrams = KitchenStockItem.ToGrams(qty, GetUnit(CbStockUnit)),
                MinQuantityGrams = KitchenStockItem.ToGrams(minQty, GetUnit(CbStockMinUnit)),
                CostPerKg = cost
            });

            // Clearing first sets _selectedStockId back to 0 so the next save is not tied to this
            // item. The pickers are reloaded so they show the changed item.
            BtnClearStock_Click(null, null);
            LoadStock();
            LoadComboBoxes();
        }

        private void BtnDeleteStock_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection there is no id to delete.
            if (_selectedStockId == 0) { MessageBox.Show("Select an item first."); return; }
            if (MessageBox.Show("Delete this kitchen stock item?", "Confirm",
                MessageBoxButton.YesNo, MessageBoxImage.Warning)
                != MessageBoxResult.Yes) return;

            KitchenService.DeleteStock(_selectedStockId);
            BtnClearStock_Click(null, null);
            LoadStock();
            LoadComboBoxes();
        }

        /// <summary>
        /// Also used by save and delete after they finish. Both unit boxes return to index 0 (kg).
        /// </summary>
        private void BtnClearStock_Click(object sender, RoutedEventArgs e)
        {
            _selectedStockId = 0;
            TxtStockName.Text = "";
            TxtStockQty.Text = "";
            TxtStockMin.Text = "";
            TxtStockCost.Text = "";
            CbStockUnit.SelectedIndex = 0;
            CbStockMinUnit.SelectedIndex = 0;
            // Clearing the grid raises DgStock_SelectionChanged, but its type check skips a null
            // item.
            DgStock.SelectedItem = null;
        }

        // ===== RECIPES =====
        private void LoadRecipes()
        {
            // Each recipe's ingredient list is fetched with its own GetItems call, one query per
            // recipe.
            var recipes = RecipeService.GetAll();
            foreach (var r in recipes)
                r.Items = RecipeService.GetItems(r.RecipeId);
            // A new list drops the grid's selection, so the selected recipe is picked again.
            int selectedId = _selectedRecipeId;
            // The id is kept in a local beforehand because a new ItemsSource can drop the
            // selection and run DgRecipes_SelectionChanged, which sets the field to 0. If the
            // recipe no longer exists, FirstOrDefault gives null and the selection stays empty.
            DgRecipes.ItemsSource = recipes;
            DgRecipes.SelectedItem = recipes.FirstOrDefault(x => x.RecipeId == selectedId);
        }

        private void DgRecipes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgRecipes.SelectedItem is Recipe r)
            {
                _selectedRecipeId = r.RecipeId;
                TxtRecipeTitle.Text = "Ingredients: " + r.DisplayName;
                // Ingredients are read again from the service rather than from r.Items. A null
                // result clears the grid.
                var full = RecipeService.GetWithItems(r.RecipeId);
                DgIngredients.ItemsSource = full?.Items;
            }
            else
            {
                // Runs whenever the grid loses its selection, including after a reload that cannot
                // find the old recipe.
                _selectedRecipeId = 0;
                TxtRecipeTitle.Text = "Select a recipe";
                DgIngredients.ItemsSource = null;
            }
        }

        private void CbRecipeProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Sizes are cleared first so the previous product's sizes do not stay when the
            // selection becomes null.
            CbRecipeSize.Items.Clear();
            var selected = CbRecipeProduct.SelectedItem as Product;
            if (selected == null) return;

            // Sizes come from every active Products row with this product name, skipping rows
            // whose size is null or empty.
            DataTable sizes = DatabaseHelper.ExecuteQuery(
                "SELECT DISTINCT ISNULL(Size,'') AS Size FROM Products WHERE ProductName=@name AND IsActive=1 AND Size IS NOT NULL AND Size <> ''",
                new SqlParameter("@name", selected.ProductName));

            // A product with no sizes gets one empty entry, so its recipe is saved and matched
            // with Size "".
            if (sizes.Rows.Count == 0)
            {
                CbRecipeSize.Items.Add(new ComboBoxItem { Content = "" });
                CbRecipeSize.SelectedIndex = 0;
                return;
            }

            var rawSizes = sizes.Rows.Cast<DataRow>().Select(r => r["Size"].ToString()).ToList();
            string[] preferredOrder = { "S", "R", "L", "XL" };
            // Known sizes come first in S, R, L, XL order, then the rest alphabetically, e.g.
            // {"XL","M","S","A"} becomes S, XL, A, M. The matching is case-sensitive.
            var orderedSizes = preferredOrder.Where(rawSizes.Contains)
                .Concat(rawSizes.Except(preferredOrder).OrderBy(s => s))
                .ToList();

            foreach (string s in orderedSizes)
                CbRecipeSize.Items.Add(new ComboBoxItem { Content = s });

            CbRecipeSize.SelectedIndex = 0;
        }

        private void BtnCreateRecipe_Click(object sender, RoutedEventArgs e)
        {
            var product = CbRecipeProduct.SelectedItem as Product;
            if (product == null)
            { MessageBox.Show("Select a product first."); return; }

            // No selected size gives "", which is the value Exists and Save then receive.
            string? size = (CbRecipeSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
            // Trim removes the trailing space from the message when size is "".
            if (RecipeService.Exists(product.ProductId, size))
            { MessageBox.Show($"Recipe already exists for {product.ProductName} {size}".Trim()); return; }

            RecipeService.Save(new Recipe { ProductId = product.ProductId, ProductName = product.ProductName, Size = size });
            // Reloading shows the new recipe, but it does not select it.
            LoadRecipes();
        }

        private void BtnDeleteRecipe_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedRecipeId == 0) { MessageBox.Show("Select a recipe first."); return; }
            if (MessageBox.Show("Delete this recipe and all its ingredients?", "Confirm",
                MessageBoxButton.YesNo, MessageBoxImage.Warning)
                != MessageBoxResult.Yes) return;

            // State is reset before LoadRecipes so the reload does not try to reselect the deleted
            // recipe.
            RecipeService.Delete(_selectedRecipeId);
            _selectedRecipeId = 0;
            TxtRecipeTitle.Text = "Select a recipe";
            DgIngredients.ItemsSource = null;
            LoadRecipes();
        }

        private void BtnAddIngredient_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedRecipeId == 0) { MessageBox.Show("Select a recipe first."); return; }
            var ingredient = CbIngredient.SelectedItem as KitchenStockItem;
            if (ingredient == null) { MessageBox.Show("Select an ingredient."); return; }

            // Hint text, non-numbers, zero and negative amounts are all rejected here.
            if (!decimal.TryParse(GetText(TxtIngredientQty), out decimal qty) || qty <= 0)
            { MessageBox.Show("Enter a valid quantity."); return; }

            // Recipe amounts are stored as grams per single product sold, which the usage report
            // multiplies by quantity sold.
            decimal gramsInRecipe = KitchenStockItem.ToGrams(qty, GetUnit(CbIngredientUnit));

            // The ingredient name is copied onto the recipe line along with the stock id.
            RecipeService.AddItem(new RecipeItem
            {
                RecipeId = _selectedRecipeId,
                KitchenStockId = ingredient.KitchenStockId,
                ItemName = ingredient.ItemName,
                QuantityGrams = gramsInRecipe
            });

            ResetField(TxtIngredientQty);
            // The ingredient grid is refreshed straight away. LoadRecipes then rebuilds each
            // recipe's Items and reselects this recipe.
            var r = RecipeService.GetWithItems(_selectedRecipeId);
            DgIngredients.ItemsSource = r?.Items;
            LoadRecipes();
        }

        private void BtnRemoveIngredient_Click(object sender, RoutedEventArgs e)
        {
            // Lines are removed by their own RecipeItemId, so this needs no recipe id, but the
            // refresh below uses _selectedRecipeId.
            if (DgIngredients.SelectedItem is not RecipeItem item)
            { MessageBox.Show("Select an ingredient."); return; }

            RecipeService.RemoveItem(item.RecipeItemId);
            var r = RecipeService.GetWithItems(_selectedRecipeId);
            DgIngredients.ItemsSource = r?.Items;
            LoadRecipes();
        }

        // ===== TRANSFERS =====
        private void LoadTransfers()
        {
            // The grid shows whatever GetTransfers returns when called with 100.
            var transfers = KitchenService.GetTransfers(100);
            DgTransfers.ItemsSource = transfers;
        }

        private void BtnTransfer_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in form order and stop at the first missing field with its own message.
            if (!(CbTransferFrom.SelectedItem is InventoryItem mainItem))
            { MessageBox.Show("Select source (main inventory) item."); return; }
            if (!(CbTransferTo.SelectedItem is KitchenStockItem kitchenItem))
            { MessageBox.Show("Select destination (kitchen) item."); return; }
            if (!decimal.TryParse(GetText(TxtTransferQty), out decimal qty) || qty <= 0)
            { MessageBox.Show("Enter a valid quantity."); return; }

            // The service receives grams, taken as one amount to move from the inventory item into
            // the kitchen item.
            decimal grams = KitchenStockItem.ToGrams(qty, GetUnit(CbTransferUnit));
            string notes = GetText(TxtTransferNotes);
            // Falls back to "Unknown" when no user is signed in.
            string transferredBy = AuthService.CurrentUser?.Username ?? "Unknown";

            try
            {
                // Any exception from the service is shown below; the form keeps its input on
                // failure so the user can retry.
                KitchenService.TransferToKitchen(
                    mainItem.InventoryId,
                    kitchenItem.KitchenStockId,
                    grams,
                    transferredBy,
                    notes);

                MessageBox.Show("Transfer successful!", "Kitchen",
                    MessageBoxButton.OK, MessageBoxImage.Information);

                ResetField(TxtTransferQty);
                ResetField(TxtTransferNotes);
                // Both the source and target quantities may have changed, so the history, stock
                // grid and pickers are all reloaded.
                LoadTransfers();
                LoadStock();
                LoadComboBoxes();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Transfer Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ===== WASTAGE =====
        private void LoadWastage()
        {
            var logs = KitchenService.GetWastageLogs(100);
            DgWastage.ItemsSource = logs;
        }

        private void BtnLogWastage_Click(object sender, RoutedEventArgs e)
        {
            if (!(CbWastageItem.SelectedItem is KitchenStockItem item))
            { MessageBox.Show("Select a kitchen stock item."); return; }
            if (!decimal.TryParse(GetText(TxtWastageQty), out decimal qty) || qty <= 0)
            { MessageBox.Show("Enter a valid quantity."); return; }

            decimal grams = KitchenStockItem.ToGrams(qty, GetUnit(CbWastageUnit));
            // With no reason picked the log records "Other".
            string reason = (CbWastageReason.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "Other";
            string notes = GetText(TxtWastageNotes);
            string loggedBy = AuthService.CurrentUser?.Username ?? "Unknown";

            try
            {
                // Like transfers, a failure shows the exception text and leaves the form filled.
                KitchenService.LogWastage(item.KitchenStockId, grams, reason, notes, loggedBy);
                MessageBox.Show("Wastage logged.", "Kitchen", MessageBoxButton.OK, MessageBoxImage.Information);
                ResetField(TxtWastageQty);
                ResetField(TxtWastageNotes);
                LoadWastage();
                LoadStock();
                LoadComboBoxes();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Wastage Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ===== USAGE REPORT =====
        private void BtnLoadUsage_Click(object sender, RoutedEventArgs e) => LoadUsage();

        private void LoadUsage()
        {
            // Cleared pickers fall back to one month ago and today. .Date removes the time, and
            // both ends are inclusive in the SQL.
            DateTime from = DpUsageFrom.SelectedDate?.Date ?? DateTime.Today.AddMonths(-1);
            DateTime to = DpUsageTo.SelectedDate?.Date ?? DateTime.Today;

            // Counts Completed orders plus Cancelled ones unless the reason starts with Kitchen
            // Issue, Out of Stock or Duplicate Order. The next query uses the same order filter so
            // the totals match.
            try
            {
                // Total orders in range
                var ordersCount = Convert.ToInt32(DatabaseHelper.ExecuteScalar(@"
                    SELECT COUNT(*) FROM Orders
                    WHERE CAST(CreatedAt AS DATE) >= @from AND CAST(CreatedAt AS DATE) <= @to
                      AND (
                          OrderStatus = 'Completed'
                          OR (OrderStatus = 'Cancelled'
                              AND (CancelReason IS NULL
                                   OR (CancelReason NOT LIKE 'Kitchen Issue%'
                                       AND CancelReason NOT LIKE 'Out of Stock%'
                                       AND CancelReason NOT LIKE 'Duplicate Order%'))
                          )
                      )",
                    new SqlParameter("@from", from),
                    new SqlParameter("@to", to)) ?? 0);
                // Order count tile; the ingredient query below uses its own rows and does not read
                // this number.
                TxtUsageOrders.Text = ordersCount.ToString();

                // Ingredient usage per product and size in the range
                var rows = DatabaseHelper.ExecuteQuery(@"
                    SELECT
                        ks.ItemName        AS IngredientName,
                        ks.CostPerKg       AS CostPerKg,
                        p.ProductName      AS ProductName,
                        oi.Size            AS Size,
                        SUM(oi.Quantity)   AS QtySold,
                        ri.QuantityGrams   AS GramsPerItem
                    FROM OrderItems oi
                    JOIN Orders o    ON o.OrderId    = oi.OrderId
                    JOIN Recipes r   ON r.ProductId  = oi.ProductId AND ISNULL(r.Size,'') = ISNULL(oi.Size,'')
                    JOIN RecipeItems ri ON ri.RecipeId = r.RecipeId
                    JOIN KitchenStock ks ON ks.KitchenStockId = ri.KitchenStockId
                    JOIN Products p  ON p.ProductId  = oi.ProductId
                    WHERE CAST(o.CreatedAt AS DATE) >= @from
                      AND CAST(o.CreatedAt AS DATE) <= @to
                      AND (
                          o.OrderStatus = 'Completed'
                          OR (o.OrderStatus = 'Cancelled'
                              AND (o.CancelReason IS NULL
                                   OR (o.CancelReason NOT LIKE 'Kitchen Issue%'
                                       AND o.CancelReason NOT LIKE 'Out of Stock%'
                                       AND o.CancelReason NOT LIKE 'Duplicate Order%'))
                          )
                      )
                    GROUP BY ks.ItemName, ks.CostPerKg, p.ProductName, oi.Size, ri.QuantityGrams
                    ",
                    new SqlParameter("@from", from),
                    new SqlParameter("@to", to));

                // Aggregate by ingredient (top chart) AND keep per-product rows (drill-down)
                var ingBucket = new Dictionary<string, IngredientUsageRow>(StringComparer.OrdinalIgnoreCase);
                // Each query row is one ingredient for one product and size, with that recipe's
                // grams per item and the quantity sold summed. Recipes match order lines by
                // product and size, with null and '' treated as the same size.
                var prodRows = new List<ProductUsageRow>();

                // Worked example: 30 sold of a product whose recipe uses 150 g of an ingredient
                // gives totalGrams 4500.
                foreach (DataRow r in rows.Rows)
                {
                    string ingredient = r["IngredientName"].ToString();
                    decimal costPerKg = Convert.ToDecimal(r["CostPerKg"]);
                    string productName = r["ProductName"].ToString();
                    // A database null size converts to "", so the label below leaves the size out.
                    string size = r["Size"]?.ToString() ?? "";
                    int qtySold = Convert.ToInt32(r["QtySold"]);
                    decimal gramsPerItem = Convert.ToDecimal(r["GramsPerItem"]);
                    decimal totalGrams = qtySold * gramsPerItem;

                    // Ingredient bucket
                    if (!ingBucket.TryGetValue(ingredient, out var bucket))
                    {
                        // Buckets are keyed by name without regard to case, so stock rows that
                        // differ only in case share one total. CostPerKg comes from the first row
                        // seen for that name.
                        bucket = new IngredientUsageRow { IngredientName = ingredient, CostPerKg = costPerKg };
                        ingBucket[ingredient] = bucket;
                    }
                    // Each product and size row adds its grams to the ingredient total.
                    bucket.TotalGrams += totalGrams;

                    // Product label (include size if present)
                    string displayProduct = string.IsNullOrWhiteSpace(size)
                        ? productName
                        : productName + " (" + size + ")";

                    // Labels read like "Burger (L)" when a size exists; each row keeps its own
                    // grams for the drill-down grid.
                    prodRows.Add(new ProductUsageRow
                    {
                        IngredientName = ingredient,
                        ProductName = displayProduct,
                        QtySold = qtySold,
                        GramsPerItem = gramsPerItem,
                        TotalGrams = totalGrams
                    });
                }

                // The new source drops any ingredient selection, so the product drill-down is
                // cleared to match.
                _usageRows = ingBucket.Values.OrderByDescending(r => r.TotalGrams).ToList();
                DgUsageByIngredient.ItemsSource = _usageRows;
                DgUsageByProduct.ItemsSource = null;

                TxtUsageIngredients.Text = _usageRows.Count.ToString();
                // Total estimated cost is the sum of each ingredient row's EstCost.
                decimal totalCost = _usageRows.Sum(r => r.EstCost);
                TxtUsageCost.Text = $"Rs. {totalCost:N0}";

                // Store all product rows so selecting an ingredient can filter
                DgUsageByIngredient.Tag = prodRows;
            }
            catch (Exception ex)
            {
                // On failure the grids and tiles keep their previous contents.
                MessageBox.Show("Error: " + ex.Message, "Usage", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DgUsageByIngredient_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tag holds rows only after a successful LoadUsage; before that there is nothing to
            // filter, so the handler returns.
            if (DgUsageByIngredient.SelectedItem is not IngredientUsageRow selected) return;
            if (DgUsageByIngredient.Tag is not List<ProductUsageRow> allRows) return;

            // The filter ignores case, as the buckets do, so the drill-down shows every row that
            // went into the selected total, largest first.
            DgUsageByProduct.ItemsSource = allRows
                .Where(r => string.Equals(r.IngredientName, selected.IngredientName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(r => r.TotalGrams)
                .ToList();
        }
    }
}
