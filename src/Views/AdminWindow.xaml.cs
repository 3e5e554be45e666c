/*
 * Runs the admin window, where products, categories, dining tables, settings, users and
 * permissions, riders, backups, inventory and customers are managed on separate tabs. The
 * constructor checks access, then fills every tab once from the database. Each edit handler
 * validates form input, writes through parameterized SQL or a service class, and then reloads the
 * affected grid so it shows the new database state. Grid selection handlers copy the picked row
 * into the edit form and into private id fields such as _selectedUserId, _selectedRiderId,
 * _selectedInvId and _selectedCustId. Later button clicks read those fields to decide which record
 * they update or delete.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using JaldaRo.Helpers;
using JaldaRo.Models;
using JaldaRo.Services;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Views
{
    public partial class AdminWindow : Window
    {
        public AdminWindow()
        {
            InitializeComponent();
            // Access is granted to admins and to any user holding the can_view_admin permission;
            // anyone else sees the message and the window closes before any query runs.
            if (!AuthService.IsAdmin && !PermissionService.Has("can_view_admin"))
            {
                MessageBox.Show("Admin access required.", "Access Denied");
                Close();
                // Without this return the loads below would still run on a window that is already
                // closing.
                return;
            }
            // Each loader fills one tab on its own. LoadCategoriesGrid also refills the two parent
            // dropdowns on the Categories tab.
            LoadProducts();
            LoadSettings();
            LoadUsers();
            LoadCategoriesForAdd();
            LoadCategoriesGrid();
            LoadTablesGrid();
            LoadRiders();
            LoadBackupSettings();
            LoadInventory();
            LoadCustomers();
        }

        // ── Products Tab ──────────────────────────────────

        private void LoadCategoriesForAdd()
        {
            // Lists only main categories, the rows with no parent. Products are attached to sub
            // categories, which are chosen in the second combo.
            CmbMainCategory.Items.Clear();
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT CategoryId, CategoryName FROM Categories WHERE ParentCategoryId IS NULL ORDER BY CategoryName");
            foreach (DataRow row in dt.Rows)
                CmbMainCategory.Items.Add(new ComboBoxItem
                {
                    Content    = row["CategoryName"].ToString(),
                    Tag        = (int)row["CategoryId"],
                    Foreground = System.Windows.Media.Brushes.White
                });
            if (CmbMainCategory.Items.Count > 0)
            {
                CmbMainCategory.SelectedIndex = 0;
                // The handler uses neither sender nor e, so passing null is enough to fill the sub
                // category combo for the first main category before the event is wired.
                CmbMainCategory_SelectionChanged(null!, null!);
            }
            // The handler is attached only after the first selection is set, so that setting does
            // not raise the event.
            CmbMainCategory.SelectionChanged += CmbMainCategory_SelectionChanged;
        }

        private void CmbMainCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null-conditional guards against the event firing before the combo exists. A
            // missing selection leaves the sub category list untouched.
            if (CmbMainCategory?.SelectedItem is not ComboBoxItem m) return;
            int parentId = (int)m.Tag;
            CmbAddCategory.Items.Clear();
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT CategoryId, CategoryName FROM Categories WHERE ParentCategoryId=@pid ORDER BY CategoryName",
                new SqlParameter("@pid", parentId));
            foreach (DataRow row in dt.Rows)
                CmbAddCategory.Items.Add(new ComboBoxItem
                {
                    Content    = row["CategoryName"].ToString(),
                    Tag        = (int)row["CategoryId"],
                    Foreground = System.Windows.Media.Brushes.White
                });
            // Auto-selecting the first sub category lets BtnAddProduct_Click work without an extra
            // click. A main category with no children leaves nothing selected, and adding a
            // product then stops with the "select a Sub Category" message.
            if (CmbAddCategory.Items.Count > 0)
                CmbAddCategory.SelectedIndex = 0;
        }

        private void CmbAddCategory_SelectionChanged(object sender, SelectionChangedEventArgs e) { }

        private void ChkHasSizes_Changed(object sender, RoutedEventArgs e)
        {
            // The handler can run while the XAML is still loading, before both panels exist, so it
            // does nothing until they are created.
            if (PanelSinglePrice == null || PanelSizePrices == null) return;
            // Checked swaps the single price box for the four per-size price boxes, and unchecked
            // swaps them back. Only the visible set is read when the product is added.
            bool hasSizes = ChkHasSizes.IsChecked == true;
            PanelSinglePrice.Visibility = hasSizes ? Visibility.Collapsed : Visibility.Visible;
            PanelSizePrices.Visibility  = hasSizes ? Visibility.Visible   : Visibility.Collapsed;
        }

        private void BtnAddProduct_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtAddName.Text))
            { MessageBox.Show("Please enter product name!"); return; }

            int subCategoryId;
            if (CmbAddCategory.SelectedItem is ComboBoxItem sc)
                subCategoryId = (int)sc.Tag;
            else { MessageBox.Show("Please select a Sub Category!"); return; }

            bool hasSizes = ChkHasSizes.IsChecked == true;
            // Text that does not parse falls back to a default: 0 for the opening stock and 5 for
            // the stock alert level.
            int stock      = int.TryParse(TxtAddStock.Text, out int s) ? s : 0;
            int stockAlert = int.TryParse(TxtStockAlert.Text, out int a) ? a : 5;

            try
            {
                // Each size becomes its own Products row with the same name, sub category, stock,
                // description and alert level, and only the Size and Price columns differ.
                // LoadProducts later merges these rows back into one grid line.
                if (hasSizes)
                {
                    var sizeEntries = new[]
                    {
                        ("S",  TxtPriceS.Text),
                        ("R",  TxtPriceR.Text),
                        ("L",  TxtPriceL.Text),
                        ("XL", TxtPriceXL.Text)
                    };
                    int added = 0;
                    foreach (var (sz, priceTxt) in sizeEntries)
                    {
                        // Blank or non-numeric size prices are skipped. For example, S "300", R
                        // "", L "abc" and XL "700" insert two rows, S at 300 and XL at 700.
                        if (!string.IsNullOrWhiteSpace(priceTxt) && decimal.TryParse(priceTxt, out decimal sp))
                        {
                            DatabaseHelper.ExecuteNonQuery(@"
                            INSERT INTO Products (CategoryId,ProductName,Size,Price,Stock,Description,StockAlert,IsActive)
                            VALUES (@cid,@pn,@sz,@pr,@st,@desc,@alert,1)",
                            new SqlParameter("@cid",   subCategoryId),
                            new SqlParameter("@pn",    TxtAddName.Text),
                            new SqlParameter("@sz",    sz),
                            new SqlParameter("@pr",    sp),
                            new SqlParameter("@st",    stock),
                            new SqlParameter("@desc",  TxtAddDesc.Text),
                            new SqlParameter("@alert", stockAlert));
                            added++;
                        }
                    }
                    // When no size had a valid price, nothing was inserted, so the form is kept
                    // for correction and no success message is shown.
                    if (added == 0) { MessageBox.Show("Please enter a valid price for at least one size!"); return; }
                }
                else
                {
                    if (!decimal.TryParse(TxtAddPrice.Text, out decimal price))
                    { MessageBox.Show("Please enter a valid price!"); return; }

                    // A product without sizes is stored as one row with a NULL Size. LoadProducts
                    // places such a row in the None slot.
                    DatabaseHelper.ExecuteNonQuery(@"
                        INSERT INTO Products (CategoryId,ProductName,Size,Price,Stock,Description,StockAlert,IsActive)
                        VALUES (@cid,@pn,NULL,@pr,@st,@desc,@alert,1)",
                    new SqlParameter("@cid",   subCategoryId),
                    new SqlParameter("@pn",    TxtAddName.Text),
                    new SqlParameter("@pr",    price),
                    new SqlParameter("@st",    stock),
                    new SqlParameter("@desc",  TxtAddDesc.Text),
                    new SqlParameter("@alert", stockAlert));
                }

                MessageBox.Show("Product added! ✅", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                // On success the form is cleared for the next product, with stock set back to 0
                // and the size panel hidden again.
                TxtAddName.Text = TxtAddPrice.Text = TxtAddDesc.Text = "";
                TxtPriceS.Text = TxtPriceR.Text = TxtPriceL.Text = TxtPriceXL.Text = "";
                TxtAddStock.Text = "0";
                ChkHasSizes.IsChecked = false;
                LoadProducts();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        /// <summary>
        /// Builds one grid line per category and product name by folding the separate size rows
        /// into per-size price and id columns.
        /// </summary>
        private void LoadProducts()
        {
            var products = ProductService.GetAllProducts();
            // Rows are grouped on the category name and product name pair. The ids kept on each
            // ProductGroupRow are what the price, delete and toggle handlers act on.
            var grouped  = products
                .GroupBy(p => new { p.CategoryName, p.ProductName })
                .Select(g =>
                {
                    var row = new ProductGroupRow
                    {
                        CategoryName = g.Key.CategoryName,
                        ProductName  = g.Key.ProductName,
                        IsActive     = g.Any(p => p.IsActive)
                    };
                    foreach (var p in g)
                    {
                        // Example: Pizza with rows S at 500 and L at 900 gives PriceS 500 and IdS,
                        // plus PriceL 900 and IdL, with the R, XL and None slots left unset. A
                        // NULL or unrecognised size falls into the None slot. If several rows land
                        // in the same slot, the last one read wins.
                        switch (p.Size ?? "")
                        {
                            case "S":  row.PriceS  = p.Price; row.IdS  = p.ProductId; break;
                            case "R":  row.PriceR  = p.Price; row.IdR  = p.ProductId; break;
                            case "L":  row.PriceL  = p.Price; row.IdL  = p.ProductId; break;
                            case "XL": row.PriceXL = p.Price; row.IdXL = p.ProductId; break;
                            default:   row.PriceNone = p.Price; row.IdNone = p.ProductId; break;
                        }
                    }
                    return row;
                })
                .OrderBy(r => r.CategoryName).ThenBy(r => r.ProductName)
                .ToList();

            DgProducts.ItemsSource = grouped;
        }

        private void DgProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgProducts.SelectedItem is not ProductGroupRow row) return;
            // The array order None, S, R, L, XL is taken to match the item order in CbPriceSize.
            // The combo is preset to the first size the selected product actually has.
            int?[] ids = { row.IdNone, row.IdS, row.IdR, row.IdL, row.IdXL };
            for (int i = 0; i < ids.Length; i++)
                if (ids[i].HasValue) { CbPriceSize.SelectedIndex = i; break; }
        }

        private void BtnUpdatePrice_Click(object sender, RoutedEventArgs e)
        {
            if (DgProducts.SelectedItem is not ProductGroupRow row)
            { MessageBox.Show("Select a product row first."); return; }
            // Negative prices are rejected, and zero is accepted.
            if (!decimal.TryParse(TxtNewPrice.Text, out decimal newPrice) || newPrice < 0)
            { MessageBox.Show("Enter a valid price."); return; }

            string size = ((CbPriceSize.SelectedItem as ComboBoxItem)
                          ?.Content?.ToString() ?? "").Trim();
            // The dash entry stands for "no size", and mapping it to an empty string routes it to
            // the IdNone slot below.
            if (size == "—") size = "";

            int? productId = size switch
            {
                "S"  => row.IdS,
                "R"  => row.IdR,
                "L"  => row.IdL,
                "XL" => row.IdXL,
                _    => row.IdNone
            };
            // Choosing a size the product lacks stops here rather than updating some other row.
            // The message shows the dash for the no-size case.
            if (!productId.HasValue) { MessageBox.Show($"'{row.ProductName}' does not have size '{(!string.IsNullOrEmpty(size) ? size : "—")}'."); return; }

            ProductService.UpdatePrice(productId.Value, newPrice);
            MessageBox.Show("Price updated!");
            LoadProducts();
        }

        private void BtnDeleteProduct_Click(object sender, RoutedEventArgs e)
        {
            if (DgProducts.SelectedItem is not ProductGroupRow row)
            { MessageBox.Show("Select a product first."); return; }
            if (MessageBox.Show($"Delete ALL sizes of '{row.ProductName}'?", "Confirm",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                // Rows are matched by product name and category name, not by the ids on the grid
                // row, so every size variant under that name and category name is removed
                // together.
                DatabaseHelper.ExecuteNonQuery("DELETE FROM Products WHERE ProductName=@name AND CategoryId IN (SELECT CategoryId FROM Categories WHERE CategoryName=@cat)",
                    new SqlParameter("@name", row.ProductName), new SqlParameter("@cat", row.CategoryName));
                MessageBox.Show("Product deleted!");
                LoadProducts();
                // The add-product combos are rebuilt after a delete. The grid is reloaded as well.
                LoadCategoriesForAdd();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void BtnToggleProduct_Click(object sender, RoutedEventArgs e)
        {
            if (DgProducts.SelectedItem is not ProductGroupRow row)
            { MessageBox.Show("Select a product first."); return; }
            try
            {
                // Each matching row inverts its own flag. When all sizes share one state they
                // switch together, and when states are mixed each row flips separately.
                DatabaseHelper.ExecuteNonQuery(
                    "UPDATE Products SET IsActive=CASE WHEN IsActive=1 THEN 0 ELSE 1 END WHERE ProductName=@name AND CategoryId IN (SELECT CategoryId FROM Categories WHERE CategoryName=@cat)",
                    new SqlParameter("@name", row.ProductName), new SqlParameter("@cat", row.CategoryName));
                LoadProducts();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        // ── Categories Tab ────────────────────────────────

        private void LoadCategoriesGrid()
        {
            // The self-join gives each sub category its parent's name, and main categories show
            // "-- Main --". Sorting on the parent name, or on the category's own name for a main
            // category, keeps each family together. Example: main Drinks with subs Cold and Hot
            // all sort under "Drinks" and then by their own names: Cold, Drinks, Hot.
            var dt = DatabaseHelper.ExecuteQuery(@"
                SELECT c.CategoryId, c.CategoryName,
                       ISNULL(p.CategoryName, '-- Main --') AS ParentName
                FROM Categories c
                LEFT JOIN Categories p ON c.ParentCategoryId = p.CategoryId
                ORDER BY ISNULL(p.CategoryName, c.CategoryName), c.CategoryName");
            DgCategories.ItemsSource = dt.DefaultView;
            LoadParentDropdowns();
        }

        /// <summary>
        /// Both combos list only main categories, so a category can be placed under a main category
        /// but never under a sub category.
        /// </summary>
        private void LoadParentDropdowns()
        {
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT CategoryId, CategoryName FROM Categories WHERE ParentCategoryId IS NULL ORDER BY CategoryName");
            CmbParentCat.Items.Clear();
            // Tag 0 on the first entry means "no parent". The add and update handlers turn any Tag
            // that is not positive into a database NULL.
            CmbParentCat.Items.Add(new ComboBoxItem { Content = "-- None (Main Category) --", Tag = 0, Foreground = System.Windows.Media.Brushes.Gray });
            foreach (DataRow row in dt.Rows)
                CmbParentCat.Items.Add(new ComboBoxItem
                {
                    Content    = row["CategoryName"].ToString(),
                    Tag        = (int)row["CategoryId"],
                    Foreground = System.Windows.Media.Brushes.White
                });
            CmbParentCat.SelectedIndex = 0;

            CmbChangeParent.Items.Clear();
            CmbChangeParent.Items.Add(new ComboBoxItem { Content = "-- None (Main Category) --", Tag = 0, Foreground = System.Windows.Media.Brushes.Gray });
            foreach (DataRow row in dt.Rows)
                CmbChangeParent.Items.Add(new ComboBoxItem
                {
                    Content    = row["CategoryName"].ToString(),
                    Tag        = (int)row["CategoryId"],
                    Foreground = System.Windows.Media.Brushes.White
                });
            CmbChangeParent.SelectedIndex = 0;
        }

        private void DgCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgCategories.SelectedItem is DataRowView row)
            {
                // ParentName comes from the grid query, either a parent's name or the "-- Main --"
                // text.
                TxtSelectedCatName.Text = $"{row["CategoryName"]} (Parent: {row["ParentName"]})";
                string parentName = row["ParentName"].ToString()!;
                // A main category matches no parent name, so it keeps the "None" entry.
                CmbChangeParent.SelectedIndex = 0;
                foreach (ComboBoxItem item in CmbChangeParent.Items)
                    if (item.Content?.ToString() == parentName)
                    { CmbChangeParent.SelectedItem = item; break; }
            }
        }

        private void BtnAddCategory_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtNewCatName.Text))
            { MessageBox.Show("Please enter category name!"); return; }

            int? parentId = null;
            // The pattern match checks that Tag holds an int before using it. Zero, the "None"
            // entry, leaves parentId null so the new row becomes a main category.
            if (CmbParentCat.SelectedItem is ComboBoxItem pc && pc.Tag is int parentTag && parentTag > 0)
                parentId = parentTag;

            try
            {
                DatabaseHelper.ExecuteNonQuery(
                    "INSERT INTO Categories (CategoryName, ParentCategoryId) VALUES (@n, @pid)",
                    new SqlParameter("@n", TxtNewCatName.Text.Trim()),
                    new SqlParameter("@pid", parentId.HasValue ? parentId.Value : System.DBNull.Value));
                MessageBox.Show("Category added! ✅");
                TxtNewCatName.Text = "";
                LoadCategoriesGrid();
                LoadCategoriesForAdd();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void BtnUpdateParent_Click(object sender, RoutedEventArgs e)
        {
            if (DgCategories.SelectedItem is not DataRowView row)
            { MessageBox.Show("Please select a category!"); return; }
            // The id is read from the grid row, so the update targets that exact category even if
            // names repeat.
            int catId = (int)row["CategoryId"];

            int? parentId = null;
            if (CmbChangeParent.SelectedItem is ComboBoxItem pc && pc.Tag is int tag && tag > 0) parentId = tag;

            try
            {
                DatabaseHelper.ExecuteNonQuery(
                    "UPDATE Categories SET ParentCategoryId=@pid WHERE CategoryId=@id",
                    new SqlParameter("@pid", parentId.HasValue ? parentId.Value : System.DBNull.Value),
                    new SqlParameter("@id", catId));
                MessageBox.Show("Parent updated! ✅");
                LoadCategoriesGrid();
                // The add-product combos are refreshed because a re-parented category can change
                // which sub categories appear under a main category.
                LoadCategoriesForAdd();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void BtnDeleteCategory_Click(object sender, RoutedEventArgs e)
        {
            if (DgCategories.SelectedItem is not DataRowView row)
            { MessageBox.Show("Please select a category."); return; }
            string name = row["CategoryName"].ToString()!;
            int    catId = (int)row["CategoryId"];
            if (MessageBox.Show($"Delete '{name}'? All products in this category will also be deleted!",
                "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                // The delete order is products first, then the child categories, then the category
                // itself. That way no product or sub category is left referring to a category id
                // that has just been removed. Products of the sub categories are caught by the IN
                // subquery before those sub categories are gone.
                DatabaseHelper.ExecuteNonQuery("DELETE FROM Products  WHERE CategoryId=@id OR CategoryId IN (SELECT CategoryId FROM Categories WHERE ParentCategoryId=@id)", new SqlParameter("@id", catId));
                DatabaseHelper.ExecuteNonQuery("DELETE FROM Categories WHERE ParentCategoryId=@id", new SqlParameter("@id", catId));
                DatabaseHelper.ExecuteNonQuery("DELETE FROM Categories WHERE CategoryId=@id", new SqlParameter("@id", catId));
                MessageBox.Show("Category deleted! ✅");
                // All three views depend on category rows, so all three are reloaded after a
                // delete.
                LoadCategoriesGrid(); LoadCategoriesForAdd(); LoadProducts();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        // ── Tables Tab ────────────────────────────────────

        private void LoadTablesGrid()
        {
            // IsOccupied is shown as stored. This tab only creates tables as free and deletes
            // them, and never changes occupancy.
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT TableId, TableNumber, IsOccupied FROM DiningTables ORDER BY TableNumber");
            DgTables.ItemsSource = dt.DefaultView;
        }

        private void BtnAddTable_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtNewTableNum.Text))
            { MessageBox.Show("Please enter a table number!"); return; }
            try
            {
                // TableNumber is sent as the trimmed text, so its type and uniqueness depend on
                // the DiningTables column.
                DatabaseHelper.ExecuteNonQuery(
                    "INSERT INTO DiningTables (TableNumber, IsOccupied) VALUES (@n, 0)",
                    new SqlParameter("@n", TxtNewTableNum.Text.Trim()));
                MessageBox.Show("Table added! ✅");
                TxtNewTableNum.Text = "";
                LoadTablesGrid();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void BtnDeleteTable_Click(object sender, RoutedEventArgs e)
        {
            if (DgTables.SelectedItem is not DataRowView row)
            { MessageBox.Show("Please select a table."); return; }
            // The number is read only for the confirm prompt. The delete itself uses TableId.
            string tblNum = row["TableNumber"].ToString()!;
            int    tblId  = (int)row["TableId"];
            if (MessageBox.Show($"Delete Table '{tblNum}'?",
                "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery("DELETE FROM DiningTables WHERE TableId=@id", new SqlParameter("@id", tblId));
                MessageBox.Show("Table deleted! ✅");
                LoadTablesGrid();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        // ── Settings Tab ──────────────────────────────────

        private void LoadSettings()
        {
            // ExecuteScalar returns null when a key has no row, and the null-conditional ToString
            // then gives a null Text instead of throwing.
            TxtRestName.Text = DatabaseHelper.ExecuteScalar("SELECT SettingValue FROM Settings WHERE SettingKey='RestaurantName'")?.ToString();
            TxtAddress.Text  = DatabaseHelper.ExecuteScalar("SELECT SettingValue FROM Settings WHERE SettingKey='Address'")?.ToString();
            TxtPhone.Text    = DatabaseHelper.ExecuteScalar("SELECT SettingValue FROM Settings WHERE SettingKey='Phone'")?.ToString();
            TxtGST.Text      = DatabaseHelper.ExecuteScalar("SELECT SettingValue FROM Settings WHERE SettingKey='GSTPercent'")?.ToString();
            TxtPrinter.Text  = DatabaseHelper.ExecuteScalar("SELECT SettingValue FROM Settings WHERE SettingKey='ThermalPrinterName'")?.ToString();
        }

        private void BtnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            // The local helper only updates existing rows. A key missing from Settings is not
            // created here, so its value is not stored.
            void Save(string key, string val)
                => DatabaseHelper.ExecuteNonQuery("UPDATE Settings SET SettingValue=@v WHERE SettingKey=@k",
                    new SqlParameter("@v", val), new SqlParameter("@k", key));
            Save("RestaurantName", TxtRestName.Text); Save("Address", TxtAddress.Text);
            Save("Phone", TxtPhone.Text); Save("GSTPercent", TxtGST.Text);
            Save("ThermalPrinterName", TxtPrinter.Text);
            // The message tells the user a restart is needed before the GST change takes effect.
            MessageBox.Show("Settings saved! Restart app for GST changes.");
        }

        // ── Users Tab ─────────────────────────────────────

        private void LoadUsers()
        {
            // The password hash is not selected, so it never reaches the grid.
            var dt = DatabaseHelper.ExecuteQuery("SELECT UserId, Username, Role, IsActive FROM Users");
            DgUsers.ItemsSource = dt.DefaultView;
        }

        private void BtnAddUser_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtNewUser.Text) || string.IsNullOrWhiteSpace(TxtNewPass.Password))
            { MessageBox.Show("Enter username and password."); return; }
            var roleItem = CmbNewRole.SelectedItem as ComboBoxItem;
            // Role is the text of the chosen combo item, and "Manager" is used when no item is
            // selected.
            string role = roleItem?.Content?.ToString() ?? "Manager";

            // Only the hash from AuthService is stored; the plain password goes no further than
            // this call.
            string hash = AuthService.HashPassword(TxtNewPass.Password);

            DatabaseHelper.ExecuteNonQuery(
                "INSERT INTO Users (Username,PasswordHash,Role) VALUES (@u,@p,@r)",
                new SqlParameter("@u", TxtNewUser.Text),
                new SqlParameter("@p", hash),
                new SqlParameter("@r", role));
            MessageBox.Show("User added!");
            TxtNewUser.Text = ""; TxtNewPass.Clear();
            LoadUsers();
        }

        private void BtnToggleUser_Click(object sender, RoutedEventArgs e)
        {
            if (DgUsers.SelectedItem is DataRowView row)
            {
                int uid = (int)row["UserId"];
                // The flag comes from the grid's loaded copy. Reloading afterwards keeps the next
                // toggle based on the stored value.
                bool active = (bool)row["IsActive"];
                DatabaseHelper.ExecuteNonQuery(
                    "UPDATE Users SET IsActive=@a WHERE UserId=@id",
                    new SqlParameter("@a", !active),
                    new SqlParameter("@id", uid));
                LoadUsers();
            }
        }

        private void BtnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            string password = TxtNewPassword.Password;
            string confirm  = TxtConfirmPass.Password;

            // A password must be at least four characters long and match its confirmation before
            // any database call is made.
            if (string.IsNullOrWhiteSpace(password) || password.Length < 4)
            { MessageBox.Show("Password must be at least 4 characters.", "Change Password", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            if (password != confirm)
            { MessageBox.Show("Passwords do not match.", "Change Password", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            // The user selected in the grid is changed when there is one. Otherwise the logged-in
            // user is. A value of 0 means neither is known.
            int userId = _selectedUserId > 0
                ? _selectedUserId
                : (AuthService.CurrentUser?.UserId ?? 0);
            if (userId == 0)
            { MessageBox.Show("Select a user first, or log out and back in.", "Change Password", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            try
            {
                string hash = AuthService.HashPassword(password);

                int rows = DatabaseHelper.ExecuteNonQuery(
                    "UPDATE Users SET PasswordHash=@h WHERE UserId=@id",
                    new SqlParameter("@h", hash),
                    new SqlParameter("@id", userId));

                // The password boxes are cleared whether or not a row was updated.
                TxtNewPassword.Clear();
                TxtConfirmPass.Clear();

                // ExecuteNonQuery returns the affected row count here, so 0 means no user has that
                // id.
                if (rows > 0)
                    MessageBox.Show("Password changed successfully!", "Change Password", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show($"No user found (UserId={userId}).", "Change Password", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (System.Exception ex)
            { MessageBox.Show("Error: " + ex.Message, "Change Password", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// Stays -1 until a user row is picked. The password and permission handlers treat a value
        /// below 1 as "no user selected".
        /// </summary>
        private int _selectedUserId = -1;

        private void DgUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgUsers.SelectedItem is DataRowView userRow)
            {
                _selectedUserId = (int)userRow["UserId"];
                TxtSelectedUser.Text = $"Editing: {userRow["Username"]} ({userRow["Role"]})";
                // The role is passed along so an Admin's permission list can be shown as fixed.
                LoadPermissionsForUser(_selectedUserId, userRow["Role"].ToString()!);
            }
        }

        /// <summary>
        /// Rebuilds the permission list as one bordered row per permission, each holding a CheckBox
        /// whose Tag is the permission key, next to its name and description.
        /// BtnSavePermissions_Click reads the keys back from this exact Border, StackPanel,
        /// CheckBox layout.
        /// </summary>
        private void LoadPermissionsForUser(int userId, string role)
        {
            PermissionsPanel.Children.Clear();

            var allPerms = DatabaseHelper.ExecuteQuery(
                "SELECT PermissionKey,PermissionName,Description FROM Permissions ORDER BY PermissionKey");

            // Get this user's granted permissions
            var userPerms = DatabaseHelper.ExecuteQuery(
                "SELECT PermissionKey FROM UserPermissions WHERE UserId=@uid AND IsAllowed=1",
                new SqlParameter("@uid", userId));
            // A set gives a constant-time lookup for each of the permission rows built below.
            var allowedSet = new HashSet<string>();
            foreach (DataRow r in userPerms.Rows)
                allowedSet.Add(r["PermissionKey"].ToString()!);

            // The role is compared exactly, so only the text "Admin" counts as admin here.
            bool isAdmin = role == "Admin";

            foreach (DataRow row in allPerms.Rows)
            {
                string key  = row["PermissionKey"].ToString()!;
                string name = row["PermissionName"].ToString()!;
                string desc = row["Description"].ToString()!;

                var border = new Border
                {
                    Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(15, 31, 53)),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(10, 8, 10, 8),
                    Margin = new Thickness(0, 3, 0, 3)
                };
                var sp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                var cb = new CheckBox
                {
                    Tag       = key,
                    IsChecked = isAdmin || allowedSet.Contains(key),
                    IsEnabled  = !isAdmin,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin    = new Thickness(0, 0, 10, 0)
                };
                var info = new StackPanel();
                info.Children.Add(new TextBlock { Text = name, Foreground = System.Windows.Media.Brushes.White, FontWeight = FontWeights.Bold, FontSize = 13 });
                info.Children.Add(new TextBlock { Text = desc, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(107, 114, 128)), FontSize = 11 });
                sp.Children.Add(cb);
                sp.Children.Add(info);
                border.Child = sp;
                PermissionsPanel.Children.Add(border);
            }

            // The note is a plain TextBlock, not a Border, so the save loop passes over it.
            if (isAdmin)
            {
                PermissionsPanel.Children.Add(new TextBlock
                {
                    Text = "Admin role automatically gets all permissions.",
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(251, 191, 36)),
                    FontSize = 12, Margin = new Thickness(0,8,0,0), TextWrapping = TextWrapping.Wrap
                });
            }
        }

        private void BtnSavePermissions_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected user there is no UserId to write rows for.
            if (_selectedUserId < 0) { MessageBox.Show("Please select a user first!"); return; }

            // Saving replaces the user's rows: everything is deleted, then one row is inserted for
            // each ticked box. Unticked permissions end up with no row. Locked Admin boxes are
            // ticked, so an Admin gets a row for every key.
            DatabaseHelper.ExecuteNonQuery("DELETE FROM UserPermissions WHERE UserId=@uid",
                new SqlParameter("@uid", _selectedUserId));

            foreach (UIElement child in PermissionsPanel.Children)
            {
                if (child is Border border)
                {
                    var sp = border.Child as StackPanel;
                    if (sp == null) continue;
                    foreach (UIElement el in sp.Children)
                    {
                        // The permission key is read from the Tag set in LoadPermissionsForUser.
                        if (el is CheckBox cb && cb.IsChecked == true)
                            DatabaseHelper.ExecuteNonQuery(
                                "INSERT INTO UserPermissions (UserId,PermissionKey,IsAllowed) VALUES (@uid,@pk,1)",
                                new SqlParameter("@uid", _selectedUserId),
                                new SqlParameter("@pk", cb.Tag.ToString()!));
                    }
                }
            }
            MessageBox.Show("Permissions saved! ✅", "Saved", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // ── Action buttons ────────────────────────────────

        private void BtnOpenOrdersHistory_Click(object sender, RoutedEventArgs e)
            => new OrdersWindow("All").ShowDialog();
        private void BtnOpenCompletedOrders_Click(object sender, RoutedEventArgs e)
            => new OrdersWindow("Completed").ShowDialog();
        private void BtnOpenSalesReports_Click(object sender, RoutedEventArgs e)
            => new ReportsWindow().ShowDialog();
        private void BtnOpenDayCloseHistory_Click(object sender, RoutedEventArgs e)
            => new DayCloseHistoryWindow().ShowDialog();
        private void BtnOpenProfitLoss_Click(object sender, RoutedEventArgs e)
            => new ProfitLossWindow().ShowDialog();
        private void BtnProductSalesReport_Click(object sender, RoutedEventArgs e)
            => new ProductSalesReportWindow().ShowDialog();
        private void BtnOpenSalary_Click(object sender, RoutedEventArgs e)
            => new SalaryWindow().ShowDialog();
        private void BtnOpenExpense_Click(object sender, RoutedEventArgs e)
            => new ExpenseWindow().ShowDialog();
        private void BtnOpenRider_Click(object sender, RoutedEventArgs e)
            => new RiderWindow().ShowDialog();
        private void BtnOpenKitchen_Click(object sender, RoutedEventArgs e)
            => new KitchenWindow().ShowDialog();

        // ── Riders Tab ────────────────────────────────────

        private int _selectedRiderId = -1;

        private void LoadRiders()
        {
            // Rows are copied into RiderRow objects, with the IsActive bit shown as "Yes" or "No"
            // text.
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT RiderId, Name, CellNo, IsActive FROM Riders ORDER BY Name");
            // Map to typed items for DataGrid
            var rows = new List<RiderRow>();
            foreach (DataRow row in dt.Rows)
                rows.Add(new RiderRow
                {
                    RiderId  = (int)row["RiderId"],
                    Name     = row["Name"].ToString()!,
                    CellNo   = row["CellNo"].ToString()!,
                    IsActive = (bool)row["IsActive"] ? "Yes" : "No"
                });
            // The binding is cleared before the new list is assigned.
            DgRiders.ItemsSource = null;
            DgRiders.ItemsSource = rows;
        }

        private void DgRiders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgRiders.SelectedItem is not RiderRow row) return;
            _selectedRiderId  = row.RiderId;
            TxtRiderName.Text = row.Name;
            TxtRiderCell.Text = row.CellNo;
            TxtSelectedRider.Text = row.Name + " (" + row.CellNo + ")";
        }

        /// <summary>
        /// The save button always inserts a new rider, even when a grid row is selected. Changes to
        /// an existing rider go through BtnUpdateRider_Click.
        /// </summary>
        private void BtnSaveRider_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtRiderName.Text))
            { MessageBox.Show("Please enter rider name!"); return; }
            try
            {
                DatabaseHelper.ExecuteNonQuery(
                    "INSERT INTO Riders (Name, CellNo) VALUES (@n,@c)",
                    new SqlParameter("@n", TxtRiderName.Text.Trim()),
                    new SqlParameter("@c", TxtRiderCell.Text.Trim()));
                MessageBox.Show("Rider saved! ✅");
                TxtRiderName.Text = ""; TxtRiderCell.Text = "";
                LoadRiders();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void BtnUpdateRider_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedRiderId < 0) { MessageBox.Show("Please select a rider!"); return; }
            try
            {
                DatabaseHelper.ExecuteNonQuery(
                    "UPDATE Riders SET Name=@n, CellNo=@c WHERE RiderId=@id",
                    new SqlParameter("@n",  TxtRiderName.Text.Trim()),
                    new SqlParameter("@c",  TxtRiderCell.Text.Trim()),
                    new SqlParameter("@id", _selectedRiderId));
                MessageBox.Show("Updated! ✅");
                TxtRiderName.Text = ""; TxtRiderCell.Text = "";
                // Resetting the id after the update means a second click needs a fresh selection
                // instead of overwriting the same rider again.
                _selectedRiderId = -1;
                LoadRiders();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        private void BtnDeleteRider_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedRiderId < 0) { MessageBox.Show("Please select a rider!"); return; }
            if (MessageBox.Show("Delete this rider?", "Confirm", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery("DELETE FROM Riders WHERE RiderId=@id",
                    new SqlParameter("@id", _selectedRiderId));
                MessageBox.Show("Deleted! ✅");
                TxtRiderName.Text = ""; TxtRiderCell.Text = "";
                _selectedRiderId = -1;
                LoadRiders();
            }
            catch (System.Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        // ── Backup ────────────────────────────────────────

        private void LoadBackupSettings()
        {
            // An unset backup path gives an empty string, and the last-backup label is then left
            // as designed.
            string path = DatabaseHelper.ExecuteScalar(
                "SELECT SettingValue FROM Settings WHERE SettingKey='BackupPath'")?.ToString() ?? "";
            TxtBackupPath.Text = path;
            if (!string.IsNullOrWhiteSpace(path))
            {
                var last = JaldaRo.Helpers.DatabaseHelper.GetLastBackupTime(path);
                // GetLastBackupTime takes the folder and returns a nullable time. It is formatted
                // as day-month-year with a 12-hour clock and AM/PM, or shown as Never when there
                // is no value.
                TxtLastBackup.Text = last.HasValue
                    ? $"Last Backup: {last.Value:dd-MM-yyyy hh:mm tt}"
                    : "Last Backup: Never";
            }
        }

        private void BtnBrowseBackup_Click(object sender, RoutedEventArgs e)
        {
            // The folder picker is the Windows Forms dialog. UseDescriptionForTitle shows the
            // description text in the dialog's title bar.
            var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                Description  = "Select Backup Folder",
                UseDescriptionForTitle = true
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TxtBackupPath.Text = dlg.SelectedPath;
                // The UPDATE changes an existing BackupPath row, and the guarded INSERT adds one
                // only when none exists. Together they store the path whether or not the key was
                // already there.
                DatabaseHelper.ExecuteNonQuery(
                    "UPDATE Settings SET SettingValue=@v WHERE SettingKey='BackupPath'",
                    new SqlParameter("@v", dlg.SelectedPath));
                DatabaseHelper.ExecuteNonQuery(
                    "IF NOT EXISTS (SELECT 1 FROM Settings WHERE SettingKey='BackupPath') " +
                    "INSERT INTO Settings(SettingKey,SettingValue) VALUES('BackupPath',@v)",
                    new SqlParameter("@v", dlg.SelectedPath));
            }
        }

        private void BtnBackupNow_Click(object sender, RoutedEventArgs e)
        {
            // The folder is read from the text box, so a path typed by hand is used for this
            // backup without being saved to Settings.
            string folder = TxtBackupPath.Text;
            if (string.IsNullOrWhiteSpace(folder))
            {
                MessageBox.Show("Please select a backup folder first.", "No Folder",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                // BackupDatabase returns the created file's path, which is shown to the user. Any
                // exception it throws ends up in the failure message.
                string file = JaldaRo.Helpers.DatabaseHelper.BackupDatabase(folder);
                var last = JaldaRo.Helpers.DatabaseHelper.GetLastBackupTime(folder);
                // A null time is formatted as empty text here, which leaves only the "Last
                // Backup:" label.
                TxtLastBackup.Text = $"Last Backup: {last:dd-MM-yyyy hh:mm tt}";
                MessageBox.Show($"Backup created successfully!\n\n{file}",
                    "Backup Complete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Backup Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ── Inventory Tab ─────────────────────────────────

        private int _selectedInvId = 0;

        private void LoadInventory()
        {
            var items = InventoryService.GetAll();
            DgInventory.ItemsSource = items;
            TxtInvTotalItems.Text   = items.Count.ToString();
            // Any status other than "OK" counts toward the low-stock total.
            TxtInvLowCount.Text     = items.Count(i => i.StockStatus != "OK").ToString();
            // N0 rounds to whole numbers with group separators for the current culture, so 12345.6
            // shows as "Rs. 12,346".
            TxtInvTotalValue.Text   = $"Rs. {items.Sum(i => i.StockValue):N0}";
            // The stock history grid is filled from InventoryService.GetMovements with the
            // argument 30.
            DgStockHistory.ItemsSource = InventoryService.GetMovements(30);
        }

        private void DgInventory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgInventory.SelectedItem is not InventoryItem item) return;
            _selectedInvId      = item.InventoryId;
            TxtInvName.Text     = item.ItemName;
            // Switching the text to white marks the fields as real values rather than gray
            // placeholders.
            TxtInvName.Foreground = System.Windows.Media.Brushes.White;
            TxtInvUnit.Text     = item.Unit;
            TxtInvUnit.Foreground = System.Windows.Media.Brushes.White;
            TxtInvQty.Text      = item.Quantity.ToString();
            TxtInvQty.Foreground = System.Windows.Media.Brushes.White;
            TxtInvMinQty.Text   = item.MinQuantity.ToString();
            TxtInvMinQty.Foreground = System.Windows.Media.Brushes.White;
            TxtInvCost.Text     = item.CostPerUnit.ToString();
            TxtInvCost.Foreground = System.Windows.Media.Brushes.White;
        }

        private void BtnSaveInv_Click(object sender, RoutedEventArgs e)
        {
            string name = TxtInvName.Text.Trim();
            // The placeholder text counts as empty, so an untouched form cannot save an item
            // literally named "Item Name".
            if (string.IsNullOrWhiteSpace(name) || name == "Item Name")
            { MessageBox.Show("Enter item name.", "Validation"); return; }

            // A failed parse leaves the value at 0. For example, the untouched "Opening Qty"
            // placeholder saves a quantity of 0.
            decimal.TryParse(TxtInvQty.Text,    out decimal qty);
            decimal.TryParse(TxtInvMinQty.Text, out decimal minQty);
            decimal.TryParse(TxtInvCost.Text,   out decimal cost);
            string unit = TxtInvUnit.Text.Trim();
            // The unit falls back to "pcs" when the unit box is blank or still shows its
            // placeholder.
            if (unit == "Unit (kg/pcs)" || string.IsNullOrWhiteSpace(unit)) unit = "pcs";

            InventoryService.Save(new InventoryItem
            {
                InventoryId  = _selectedInvId,
                ItemName     = name,
                Unit         = unit,
                Quantity     = qty,
                MinQuantity  = minQty,
                CostPerUnit  = cost
            });
            // Clearing the id after a save makes the next save use id 0 unless another row is
            // selected first.
            _selectedInvId = 0;
            ResetInvForm();
            LoadInventory();
            MessageBox.Show("Item saved!", "Inventory");
        }

        private void BtnClearInv_Click(object sender, RoutedEventArgs e)
        {
            _selectedInvId = 0;
            // Clearing the grid selection keeps the form and the grid in step after the reset.
            DgInventory.SelectedItem = null;
            ResetInvForm();
        }

        private void BtnDeleteInv_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedInvId == 0)
            { MessageBox.Show("Select an item to delete.", "Inventory"); return; }
            if (MessageBox.Show("Delete this item?", "Confirm", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            InventoryService.Delete(_selectedInvId);
            _selectedInvId = 0;
            ResetInvForm();
            LoadInventory();
        }

        private void BtnStockIn_Click(object sender, RoutedEventArgs e)  => AdjustStock("IN");
        private void BtnStockOut_Click(object sender, RoutedEventArgs e) => AdjustStock("OUT");

        private void AdjustStock(string moveType)
        {
            if (_selectedInvId == 0) { MessageBox.Show("Select an inventory item first.", "Adjust Stock"); return; }
            // Only positive quantities are accepted. Direction comes from moveType, "IN" or "OUT",
            // not from the sign.
            if (!decimal.TryParse(TxtAdjQty.Text.Trim(), out decimal qty) || qty <= 0)
            { MessageBox.Show("Enter a valid quantity.", "Adjust Stock"); return; }
            string note = TxtAdjNote.Text.Trim();
            // The placeholder text is treated as an empty note.
            if (note == "Reason (e.g. Purchase / Wastage)") note = "";
            InventoryService.AdjustStock(_selectedInvId, qty, moveType, note,
                AuthService.CurrentUser?.Username ?? "");
            LoadInventory();
            ResetAdjForm();
            MessageBox.Show($"Stock {(moveType == "IN" ? "added" : "removed")} successfully.", "Stock Adjusted");
        }

        private void ResetAdjForm()
        {
            // Gray text (156, 163, 175) marks a box as showing its placeholder. The same color is
            // used by the other reset helpers and the LostFocus handlers.
            void Reset(TextBox tb, string ph)
            { tb.Text = ph; tb.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(156,163,175)); }
            Reset(TxtAdjQty,  "Qty");
            Reset(TxtAdjNote, "Reason (e.g. Purchase / Wastage)");
        }

        private void ResetInvForm()
        {
            void Reset(TextBox tb, string placeholder)
            {
                tb.Text = placeholder;
                tb.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(156,163,175));
            }
            Reset(TxtInvName,    "Item Name");
            Reset(TxtInvUnit,    "Unit (kg/pcs)");
            Reset(TxtInvQty,     "Opening Qty");
            Reset(TxtInvMinQty,  "Min Alert Qty");
            Reset(TxtInvCost,    "Cost/Unit Rs.");
        }

        private void TxtInv_GotFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder is detected by comparing the text with the box's Tag. This only
            // works if each box's Tag holds the same placeholder text used by ResetInvForm.
            if (sender is TextBox tb && tb.Text == tb.Tag?.ToString())
            { tb.Text = ""; tb.Foreground = System.Windows.Media.Brushes.White; }
        }
        private void TxtInv_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box gets its Tag text back as a gray placeholder. A box with no Tag is left
            // blank.
            if (sender is TextBox tb && string.IsNullOrWhiteSpace(tb.Text))
            { tb.Text = tb.Tag?.ToString() ?? ""; tb.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(156,163,175)); }
        }

        // ── Customers Tab ─────────────────────────────────────

        private int _selectedCustId = 0;

        private void ResetCustForm()
        {
            void Reset(TextBox tb, string ph)
            {
                tb.Text = ph;
                tb.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(156, 163, 175));
            }
            Reset(TxtCustName,    "Full Name");
            Reset(TxtCustPhone,   "Phone Number");
            Reset(TxtCustAddress, "Address");
            // The id and grid selection are cleared along with the fields, so the next save
            // inserts a new customer.
            _selectedCustId = 0;
            DgCustomers.SelectedItem = null;
        }

        private void BtnSaveCust_Click(object sender, RoutedEventArgs e)
        {
            string name    = TxtCustName.Text.Trim();
            string phone   = TxtCustPhone.Text.Trim();
            string address = TxtCustAddress.Text.Trim();

            // Placeholder text is treated as empty before validation. Without this, the untouched
            // phone box would pass the required-phone check.
            if (name == "Full Name")       name    = "";
            if (phone == "Phone Number")   phone   = "";
            if (address == "Address")      address = "";

            if (string.IsNullOrWhiteSpace(phone))
            { MessageBox.Show("Phone number is required.", "Validation"); return; }

            try
            {
                if (_selectedCustId > 0)
                {
                    // Update
                    DatabaseHelper.ExecuteNonQuery(
                        "UPDATE Customers SET Name=@n, Phone=@ph, Address=@a WHERE CustomerId=@id",
                        new SqlParameter("@n",  string.IsNullOrWhiteSpace(name) ? "Customer" : name),
                        new SqlParameter("@ph", phone),
                        new SqlParameter("@a",  address),
                        new SqlParameter("@id", _selectedCustId));
                }
                else
                {
                    // New — check duplicate
                    if (CustomerService.GetByPhone(phone) != null)
                    { MessageBox.Show($"A customer with phone '{phone}' already exists.", "Duplicate"); return; }
                    DatabaseHelper.ExecuteNonQuery(
                        "INSERT INTO Customers (Name, Phone, Address, TotalOrders, TotalSpent) VALUES (@n,@ph,@a,0,0)",
                        new SqlParameter("@n",  string.IsNullOrWhiteSpace(name) ? "Customer" : name),
                        new SqlParameter("@ph", phone),
                        new SqlParameter("@a",  address));
                }
                MessageBox.Show("Customer saved! ✅", "Customers");
                ResetCustForm();
                LoadCustomers();
            }
            catch (System.Exception ex)
            { MessageBox.Show("Error: " + ex.Message); }
        }

        private void BtnClearCust_Click(object sender, RoutedEventArgs e)
        {
            ResetCustForm();
        }

        private void DgCustomers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgCustomers.SelectedItem is not CustomerInfo c) return;
            _selectedCustId       = c.CustomerId;
            TxtCustName.Text      = c.Name;
            TxtCustName.Foreground = System.Windows.Media.Brushes.White;
            TxtCustPhone.Text     = c.Phone;
            TxtCustPhone.Foreground = System.Windows.Media.Brushes.White;
            TxtCustAddress.Text   = c.Address;
            TxtCustAddress.Foreground = System.Windows.Media.Brushes.White;
        }

        private void LoadCustomers(string search = "")
        {
            // The search text is passed to CustomerService.GetAll, and an empty string is the
            // default when no search is given.
            var dt = CustomerService.GetAll(search);
            var list = new System.Collections.Generic.List<CustomerInfo>();
            foreach (DataRow row in dt.Rows)
                list.Add(new CustomerInfo
                {
                    CustomerId  = (int)row["CustomerId"],
                    Name        = row["Name"].ToString()!,
                    Phone       = row["Phone"].ToString()!,
                    Address     = row["Address"]?.ToString() ?? "",
                    TotalOrders = (int)row["TotalOrders"],
                    TotalSpent  = (decimal)row["TotalSpent"],
                    CreatedAt   = (System.DateTime)row["CreatedAt"]
                });
            DgCustomers.ItemsSource = list;
        }

        private void TxtCustSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TxtCustSearch.Text == "Search by name or phone...")
            { TxtCustSearch.Text = ""; TxtCustSearch.Foreground = System.Windows.Media.Brushes.White; }
        }

        private void TxtCustSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtCustSearch.Text))
            { TxtCustSearch.Text = "Search by name or phone..."; TxtCustSearch.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(156, 163, 175)); }
        }

        /// <summary>
        /// The list reloads on every keystroke. Placeholder text is ignored, so focus changes that
        /// set or clear it do not trigger a filtered search.
        /// </summary>
        private void TxtCustSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            string s = TxtCustSearch.Text.Trim();
            if (s == "Search by name or phone...") return;
            LoadCustomers(s);
        }

        private void BtnCustClear_Click(object sender, RoutedEventArgs e)
        {
            // Setting the placeholder raises TextChanged, which returns early on the placeholder.
            // The explicit call below then reloads the unfiltered list.
            TxtCustSearch.Text = "Search by name or phone...";
            TxtCustSearch.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(156, 163, 175));
            LoadCustomers();
        }
    }
}
