/*
 * Runs the point-of-sale screen. It builds a category menu from the database, lets the cashier add
 * sized products to a cart, and saves, prints or reloads orders. Menu rows flow from
 * LoadMenuFromDB into the _menu dictionary. RenderProductsInBoxes or RenderSearchResults draws
 * them as cards, and each size button's Tag carries product id, name, size and price into
 * BtnSize_Click, which fills _cart. CalculateTotals recomputes subtotal, discount and GST after
 * cart or discount changes, and the save and bill handlers repeat that arithmetic when they build
 * an Order. Shared fields such as _editingOrderId, _billNo, _selectedTable and the rider selection
 * decide what a save writes, and ClearAll resets them between orders; blank customer boxes hold
 * placeholder text that every reader compares against and treats as empty.
 */
using JaldaRo.Helpers;
using JaldaRo.Models;
using JaldaRo.Services;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

namespace JaldaRo.Views
{
    public partial class MainWindow : Window
    {
        // ── STATE ──
        private ObservableCollection<OrderItem> _cart
            = new ObservableCollection<OrderItem>();
        /// <summary>
        /// Compared as a literal string throughout: "Dine-In" and "Delivery" turn on the table and
        /// rider panels and their checks, and any other value behaves as takeaway.
        /// </summary>
        private string _orderType = "Takeaway";
        /// <summary>
        /// Empty until the first RenderNav succeeds; the search handlers use it to redraw the
        /// section once the search box empties.
        /// </summary>
        private string _activeNav = "";  // currently selected nav tab
        /// <summary>
        /// Read from the Settings table on load and applied by CalculateTotals, the save and the
        /// bill to the amount left after the discount.
        /// </summary>
        private decimal _gstPercent = 0;
        /// <summary>
        /// Null while a new order is being built; LoadOrderForEdit sets it, so a save then updates
        /// that order instead of inserting one and prints no kitchen slip.
        /// </summary>
        private int? _editingOrderId = null;
        /// <summary>
        /// Once a bill print sets it, a later save reuses it instead of drawing again; ClearAll
        /// puts it back to 0.
        /// </summary>
        private int _billNo = 0;  // bill number drawn by the new cart's first print, 0 if none
        /// <summary>
        /// Rows from DiningTables, reloaded by LoadTables; used to turn the selected table number
        /// into a TableId and to paint occupied tables.
        /// </summary>
        private List<DiningTable> _tables = new List<DiningTable>();
        /// <summary>
        /// Holds the table number taken from the button Tag, not the TableId; empty means no table,
        /// which ValidateOrder rejects for Dine-In.
        /// </summary>
        private string _selectedTable = "";
        /// <summary>
        /// 0 means no rider: the combo's placeholder item carries Tag 0, and saves turn 0 into a
        /// null RiderId.
        /// </summary>
        private int _selectedRiderId = 0;
        private string _selectedRiderName = "";

        // ── MENU: Category > SubCategory > Flavors ──
        private Dictionary<string, Dictionary<string, List<MenuFlavor>>>
            _menu = new Dictionary<string, Dictionary<string, List<MenuFlavor>>>();

        // ── FIXED NAV ORDER ──
        private static readonly string[] NAV_ORDER = { "Pizza", "FastFood", "Deals", "Extra", "Bar" };

        // ── FIXED SIZE ORDER ──
        private static readonly string[] SIZE_ORDER = { "S", "R", "L", "XL", "-" };

        public MainWindow()
        {
            InitializeComponent();
            // The items control is bound to _cart once here, so every later add, remove or clear
            // on _cart shows without rebinding.
            CartItemsControl.ItemsSource = _cart;
        }

        // ══════ LOAD ══════
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no signed-in user the label reads "Unknown (?)".
            TxtCashier.Text = $"{AuthService.CurrentUser?.Username ?? "Unknown"} ({AuthService.CurrentUser?.Role ?? "?"})";
            var obj = DatabaseHelper.ExecuteScalar(
                "SELECT SettingValue FROM Settings WHERE SettingKey='GSTPercent'", null);
            // A missing GST setting falls back to "0", so totals then carry no tax.
            _gstPercent = Convert.ToDecimal(obj ?? "0");

            // Per-permission checks
            if (!AuthService.IsAdmin)
            {
                // Admins skip every one of these checks and see all controls; for other users each
                // missing permission collapses one control, including the whole discount panel.
                if (!PermissionService.Has("can_view_admin")) BtnAdmin.Visibility = Visibility.Collapsed;
                if (!PermissionService.Has("can_view_reports")) BtnReports.Visibility = Visibility.Collapsed;
                if (!PermissionService.Has("can_day_close")) BtnDayClose.Visibility = Visibility.Collapsed;
                if (!PermissionService.Has("can_view_summary")) BtnSummary.Visibility = Visibility.Collapsed;
                if (!PermissionService.Has("can_open_drawer")) BtnCashDrawer.Visibility = Visibility.Collapsed;
                if (!PermissionService.Has("can_give_discount")) PanelDiscount.Visibility = Visibility.Collapsed;
                if (!PermissionService.Has("can_edit_order")) BtnEditOrder.Visibility = Visibility.Collapsed;
                if (!PermissionService.Has("can_print_bill")) BtnPrintBill.Visibility = Visibility.Collapsed;
                if (!PermissionService.Has("can_print_kitchen")) BtnKitchenSlip.Visibility = Visibility.Collapsed;
                if (!PermissionService.Has("can_view_running")) BtnRunningOrders.Visibility = Visibility.Collapsed;
            }

            // Tables and riders load before SetOrderTypeUI, because that call repaints the table
            // buttons and resets the rider combo to its placeholder when it has items.
            LoadTables();
            LoadMenuFromDB();
            LoadRiderDropdown();
            RefreshDashboard();
            SetOrderTypeUI("Takeaway");
        }

        private void LoadRiderDropdown()
        {
            // Clearing first lets BtnAdmin_Click call this again after riders change without
            // listing them twice.
            CmbRider.Items.Clear();
            // "Select" placeholder
            CmbRider.Items.Add(new ComboBoxItem
            {
                Content = "-- Select Rider --",
                Tag = 0,
                Foreground = System.Windows.Media.Brushes.Gray
            });

            // Only active riders follow the placeholder, sorted by name.
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT RiderId, Name FROM Riders WHERE IsActive=1 ORDER BY Name");
            foreach (DataRow row in dt.Rows)
            {
                CmbRider.Items.Add(new ComboBoxItem
                {
                    Content = row["Name"].ToString(),
                    Tag = (int)row["RiderId"],
                    Foreground = System.Windows.Media.Brushes.White
                });
            }
            // Index 0 is the placeholder, so the form starts with no rider.
            CmbRider.SelectedIndex = 0;

            // Any item whose Tag is not a positive int, the placeholder included, clears the
            // rider; setting SelectedIndex to 0 elsewhere therefore also clears _selectedRiderId
            // and _selectedRiderName.
            CmbRider.SelectionChanged += (s, e) =>
            {
                if (CmbRider.SelectedItem is ComboBoxItem item && item.Tag is int rid && rid > 0)
                {
                    _selectedRiderId = rid;
                    _selectedRiderName = item.Content?.ToString() ?? "";
                }
                else { _selectedRiderId = 0; _selectedRiderName = ""; }
            };
        }

        // ══════ LOAD MENU FROM SQL ══════
        public void LoadMenuFromDB()
        {
            // Emptied first so a reload after admin changes rebuilds the menu from the database
            // alone.
            _menu.Clear();
            try
            {
                // Top-level categories and subcategories (with ParentCategoryId)
                var dtCat = DatabaseHelper.ExecuteQuery(
                    "SELECT CategoryId, CategoryName FROM Categories WHERE ParentCategoryId IS NULL ORDER BY CategoryId");
                // Subcategories are the rows with a parent; only those whose parent is a top-level
                // category reach the menu.
                var dtSub = DatabaseHelper.ExecuteQuery(
                    "SELECT CategoryId, CategoryName, ParentCategoryId FROM Categories WHERE ParentCategoryId IS NOT NULL ORDER BY CategoryId");
                // Only active products are read; ordering by category and then name fixes the
                // order of flavors inside each subcategory.
                var dtProd = DatabaseHelper.ExecuteQuery(@"
                    SELECT p.ProductId, p.ProductName, p.Size, p.Price, p.CategoryId
                    FROM Products p WHERE p.IsActive = 1
                    ORDER BY p.CategoryId, p.ProductName");

                var catIdToName = new Dictionary<int, string>();
                foreach (DataRow r in dtCat.Rows)
                    catIdToName[(int)r["CategoryId"]] = r["CategoryName"].ToString()!;

                // Maps each subcategory id to its name and parent id, used below to place
                // products.
                var subIdToInfo = new Dictionary<int, (string name, int parentId)>();
                foreach (DataRow r in dtSub.Rows)
                    subIdToInfo[(int)r["CategoryId"]] = (r["CategoryName"].ToString()!, (int)r["ParentCategoryId"]);

                // Build menu structure
                foreach (DataRow r in dtCat.Rows)
                    _menu[r["CategoryName"].ToString()!] =
                        new Dictionary<string, List<MenuFlavor>>();

                // Subcategories are created empty here; RenderProductsInBoxes later hides any that
                // received no products.
                foreach (var kv in subIdToInfo)
                {
                    if (catIdToName.TryGetValue(kv.Value.parentId, out var parentName))
                        if (!_menu[parentName].ContainsKey(kv.Value.name))
                            _menu[parentName][kv.Value.name] = new List<MenuFlavor>();
                }

                // Add products grouped by parent category
                foreach (DataRow r in dtProd.Rows)
                {
                    int catId   = (int)r["CategoryId"];
                    string pName = r["ProductName"].ToString()!;
                    // A null Size becomes "-", the single-size marker that MakeProductCard shows
                    // as an "Add" button and BtnSize_Click stores as a null Size.
                    string pSize = r["Size"] == DBNull.Value
                        ? "-" : r["Size"].ToString()!;
                    decimal pPrice = (decimal)r["Price"];

                    // Find parent menu section and sub-category
                    string? parentSec = null;
                    string? subCatName = null;

                    // A product in a subcategory goes under that subcategory's parent section; if
                    // the parent is not a top-level category, parentSec stays null and the product
                    // is skipped below.
                    if (subIdToInfo.TryGetValue(catId, out var si))
                    {
                        subCatName = si.name;
                        catIdToName.TryGetValue(si.parentId, out parentSec);
                    }
                    else if (catIdToName.TryGetValue(catId, out var directCat))
                    {
                        // Product sits directly in a top-level section
                        parentSec = directCat;
                        // A product filed directly under a section shows in a box titled with the
                        // section's own name.
                        subCatName = directCat;
                        // Ensure it exists in _menu as subcategory
                        if (!_menu[parentSec].ContainsKey(subCatName))
                            _menu[parentSec][subCatName] = new List<MenuFlavor>();
                    }

                    // Products whose category is in neither map are dropped from the menu.
                    if (parentSec == null || subCatName == null) continue;
                    // Every name found in catIdToName already keys _menu, since both were built
                    // from the same category rows.
                    if (!_menu.ContainsKey(parentSec)) continue;
                    if (!_menu[parentSec].ContainsKey(subCatName))
                        _menu[parentSec][subCatName] = new List<MenuFlavor>();

                    int pid = (int)r["ProductId"];
                    // Rows with the same product name in one subcategory become one flavor with
                    // several sizes. The flavor keeps the ProductId of the first row read, and
                    // each size the ProductId of its own row.
                    var existing = _menu[parentSec][subCatName]
                        .FirstOrDefault(f => f.Name == pName);
                    // Example: rows "Tikka" S and "Tikka" L in one subcategory give one flavor
                    // with sizes S and L; a second row with the same name and size overwrites the
                    // earlier price and id.
                    if (existing != null)
                        existing.Sizes[pSize] = pPrice;
                    else
                        _menu[parentSec][subCatName].Add(new MenuFlavor(pName, pid,
                            new Dictionary<string, decimal> { { pSize, pPrice } }));
                    (existing ?? _menu[parentSec][subCatName].Last()).SizeIds[pSize] = pid;
                }
            }
            catch (Exception ex)
            {
                // On error the message shows and the nav buttons are not rebuilt, so the nav panel
                // keeps its earlier buttons.
                System.Windows.MessageBox.Show("Menu load error: " + ex.Message);
                return;
            }

            // Cashier: filter menu sections based on permissions
            if (!AuthService.IsAdmin)
            {
                // Sections the cashier may not open are removed from _menu itself, so nav buttons,
                // boxes and search all leave them out.
                var allowed = _menu.Keys.Where(k => PermissionService.HasCategoryAccess(k)).ToList();
                var toRemove = _menu.Keys.Except(allowed).ToList();
                foreach (var k in toRemove) _menu.Remove(k);
            }

            UpdateNavButtons();
            // The first section in NAV_ORDER that exists opens first; failing that, the first
            // remaining key; an empty menu leaves the product area as it was.
            var firstNav = NAV_ORDER.FirstOrDefault(n => _menu.ContainsKey(n))
                           ?? _menu.Keys.FirstOrDefault();
            if (firstNav != null)
                RenderNav(firstNav);
        }

        // ══════ NAV BUTTONS — Fixed Order ══════
        private void UpdateNavButtons()
        {
            NavPanel.Children.Clear();

            // Known sections come first in NAV_ORDER's order, then the rest in dictionary order.
            // Example: keys Bar, Drinks, Pizza give buttons Pizza, Bar, Drinks.
            var ordered = NAV_ORDER.Where(n => _menu.ContainsKey(n)).ToList();
            foreach (var k in _menu.Keys)
                if (!ordered.Contains(k)) ordered.Add(k);

            foreach (var key in ordered)
            {
                var btn = new Button
                {
                    Content    = key,
                    Tag        = key,
                    Style      = (Style)Resources["CtrlBtn"],
                    Background = new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                    Foreground = Brushes.White,
                    Margin     = new Thickness(4, 0, 4, 0)
                };
                // Each button's Tag holds its section name, which BtnNav_Click passes on and
                // RenderNav compares to pick the highlighted button.
                btn.Click += BtnNav_Click;
                NavPanel.Children.Add(btn);
            }
        }

        private void BtnNav_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn)) return;
            // Clear the search when navigating via nav
            TxtSearch.Text = "🔍  Search product...";
            // Putting the placeholder back fires TxtSearch_TextChanged, which redraws the previous
            // section before RenderNav draws the chosen one.
            TxtSearch.Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128));
            RenderNav(btn.Tag?.ToString() ?? "");
        }

        private void BtnRunning_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal, so the dashboard refresh runs only after it closes and shows
            // the database as it stands then.
            new RunningOrdersWindow(this).ShowDialog();
            RefreshDashboard();
        }

        // ══════ RENDER NAV ══════
        private void RenderNav(string nav)
        {
            // An unknown name is ignored and leaves both the view and _activeNav unchanged.
            if (!_menu.ContainsKey(nav)) return;
            _activeNav = nav;

            foreach (Button btn in NavPanel.Children)
            {
                // Only the button whose Tag equals the section gets the highlight brush; all
                // others go back to the normal brush.
                btn.Background = btn.Tag?.ToString() == nav
                    ? new SolidColorBrush(Color.FromRgb(233, 69, 96))
                    : new SolidColorBrush(Color.FromRgb(55, 65, 81));
                btn.Foreground = Brushes.White;
            }

            SubCatPanel.Children.Clear();
            RenderProductsInBoxes(nav);
        }

        // ══════ PRODUCTS IN SUB-CAT BOXES ══════
        private void RenderProductsInBoxes(string nav)
        {
            ProductsPanel.Children.Clear();
            if (!_menu.ContainsKey(nav)) return;

            // Subcategories with no flavors get no box; a section with none at all leaves the
            // panel empty.
            var subCats = _menu[nav]
                .Where(s => s.Value.Count > 0).ToList();
            if (subCats.Count == 0) return;

            // Attach Loaded handler for proper column width after render
            ProductsPanel.Loaded -= OnProductsPanelLoaded;
            // The handler is removed before it is added, so it stays subscribed once however often
            // this runs; it repeats the width pass once the panel has loaded.
            ProductsPanel.Tag = nav; // store nav for re-layout
            ProductsPanel.Loaded += OnProductsPanelLoaded;

            // Determine initial column count
            int cols = (nav == "Pizza" || nav == "FastFood") ? 3 : 4;

            // Outer box per sub-category
            foreach (var sub in subCats)
            {
                // The Tag marks the box for SetEqualBoxWidths and carries the preferred column
                // count after the bar, e.g. "subcat-box|3" for Pizza and "subcat-box|4" for Bar.
                var box = new Border
                {
                    Background      = new SolidColorBrush(Color.FromRgb(15, 25, 50)),
                    BorderBrush     = new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                    BorderThickness = new Thickness(1),
                    CornerRadius    = new CornerRadius(8),
                    Margin          = new Thickness(6),
                    Padding         = new Thickness(8, 6, 8, 8),
                    VerticalAlignment = VerticalAlignment.Top,
                    // Store cols count in Tag for layout update
                    Tag = $"subcat-box|{cols}"
                };

                var outerPanel = new StackPanel();

                // Sub-cat label
                outerPanel.Children.Add(new TextBlock
                {
                    Text       = sub.Key,
                    Foreground = new SolidColorBrush(Color.FromRgb(233, 69, 96)),
                    FontWeight = FontWeights.Bold,
                    FontSize   = 14,
                    Margin     = new Thickness(0, 0, 0, 8),
                    TextAlignment = TextAlignment.Center
                });

                // Product grid — use Grid with equal columns and rows
                var grid = new Grid();
                // Two equal star columns; cards fill row by row, so 5 flavors take rows 0, 0, 1,
                // 1, 2 and the last row has one card in the left column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                int si = 0, ci = 0;
                foreach (var flavor in sub.Value)
                {
                    // A new Auto-height row is added whenever the row index reaches the row count,
                    // which happens at each row's first card.
                    if (si >= grid.RowDefinitions.Count)
                        grid.RowDefinitions.Add(new RowDefinition {
                            Height = System.Windows.GridLength.Auto });

                    var card = MakeProductCard(flavor);
                    Grid.SetRow(card, si);
                    Grid.SetColumn(card, ci);
                    grid.Children.Add(card);
                    ci++;
                    if (ci >= 2) { ci = 0; si++; }
                }

                outerPanel.Children.Add(grid);
                box.Child = outerPanel;
                ProductsPanel.Children.Add(box);
            }

            // If the panel has no width yet this returns early, and the Loaded or SizeChanged
            // handlers size the boxes later.
            SetEqualBoxWidths();
        }

        private void OnProductsPanelLoaded(object? sender, RoutedEventArgs e)
        {
            SetEqualBoxWidths();
        }

        /// <summary>
        /// Every size change of the window or of the scroll area reruns the width pass so boxes
        /// follow the space available.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetEqualBoxWidths();
        }

        private void ProductsScroll_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetEqualBoxWidths();
        }

        // ══════ EQUAL WIDTH HELPER ══════
        private void SetEqualBoxWidths()
        {
            // Search results are bare cards without this Tag, so during a search the pass finds no
            // boxes and returns.
            var boxes = ProductsPanel.Children.OfType<Border>()
                .Where(b => b.Tag?.ToString()?.StartsWith("subcat-box") == true).ToList();
            if (boxes.Count == 0) return;

            // Use ActualWidth of the ScrollViewer minus scrollbar
            double avail;
            // The ScrollViewer width less 14 for the scrollbar is used once it has been laid out;
            // before that, the panel's own width.
            if (ProductsPanel.Parent is ScrollViewer sv && sv.ActualWidth > 0)
                avail = sv.ActualWidth - 14;
            else
                avail = ProductsPanel.ActualWidth;

            if (avail <= 0) return;

            int n = boxes.Count;
            foreach (var box in boxes)
            {
                var parts = box.Tag?.ToString()?.Split('|');
                // A Tag with no readable number after the bar falls back to 3 columns.
                int preferred = (parts != null && parts.Length > 1 && int.TryParse(parts[1], out int p)) ? p : 3;

                // Wrap into multiple rows if columns exceed available space
                int cols = Math.Min(preferred, n);
                // Example: 5 boxes preferring 3 columns at 1000 wide get 3 columns and a width of
                // 1000 / 3 - 14, about 319; at 800 the cap is 2 and the width 386; under 600 each
                // box takes a full row. With 2 boxes the count caps at 2, so they share the row.
                if (avail < 600) cols = Math.Min(cols, 1);
                else if (avail < 900) cols = Math.Min(cols, 2);

                double w = avail / cols - 14;
                // Width never goes below 180, so on narrow space boxes overflow rather than shrink
                // further.
                if (w < 180) w = 180;
                box.Width = w;
            }
        }

        // ══════ SEARCH ══════
        private void TxtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder is real text in the box, so focus empties it only while it still
            // shows the placeholder.
            if (TxtSearch.Text == "🔍  Search product...")
            {
                TxtSearch.Text = "";
                TxtSearch.Foreground = Brushes.White;
            }
        }
        private void TxtSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace text is replaced with the placeholder and its grey brush.
            if (string.IsNullOrWhiteSpace(TxtSearch.Text))
            {
                TxtSearch.Text = "🔍  Search product...";
                TxtSearch.Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128));
            }
        }
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            string q = TxtSearch.Text.Trim();
            // Trimmed text equal to the placeholder, or blank, counts as no search; this also runs
            // whenever code puts the placeholder back.
            if (q == "🔍  Search product..." || string.IsNullOrWhiteSpace(q))
            {
                // Resume normal nav view
                if (!string.IsNullOrEmpty(_activeNav)) RenderProductsInBoxes(_activeNav);
                return;
            }

            // Search across all sections and sub-categories
            RenderSearchResults(q.ToLower());
        }

        private void BtnClearSearch_Click(object sender, RoutedEventArgs e)
        {
            // Setting the placeholder already redraws the section through TextChanged, and the
            // call below draws it a second time.
            TxtSearch.Text = "🔍  Search product...";
            TxtSearch.Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128));
            if (!string.IsNullOrEmpty(_activeNav)) RenderProductsInBoxes(_activeNav);
        }

        private void RenderSearchResults(string query)
        {
            // The subcategory panel is cleared as well, leaving only matching cards.
            ProductsPanel.Children.Clear();
            SubCatPanel.Children.Clear();

            // found ends equal to allMatches.Count; only its zero case is used, to show the empty
            // message.
            int found = 0;

            // Gather all matching products
            var allMatches = new List<(string sectionName, string subCat, MenuFlavor flavor)>();
            foreach (var nav in _menu.Keys)
            {
                foreach (var sub in _menu[nav])
                {
                    foreach (var flavor in sub.Value)
                    {
                        // A match on the section or subcategory name lists every flavor under it,
                        // so the query "pizza" lists all flavors of a section named Pizza even
                        // when their names lack the word; the query arrives lower-cased from
                        // TextChanged.
                        if (flavor.Name.ToLower().Contains(query)
                            || nav.ToLower().Contains(query)
                            || sub.Key.ToLower().Contains(query))
                        {
                            allMatches.Add((nav, sub.Key, flavor));
                            found++;
                        }
                    }
                }
            }

            foreach (var m in allMatches)
            {
                // Matching cards go straight into the panel, not into subcategory boxes, each
                // captioned "section > subcategory".
                ProductsPanel.Children.Add(MakeProductCard(m.flavor, isSearchResult: true,
                    searchCat: $"{m.sectionName} > {m.subCat}"));
            }

            if (found == 0)
                ProductsPanel.Children.Add(new TextBlock
                {
                    Text = $"No products found for \"{query}\"",
                    Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                    FontSize = 16,
                    Margin = new Thickness(20, 30, 0, 0)
                });
        }

        // ══════ PRODUCT CARD ══════
        private System.Windows.Controls.Border MakeProductCard(MenuFlavor flavor,
            bool isSearchResult = false, string searchCat = "")
        {
            // Search-result cards get the highlight border brush; menu cards get the normal one.
            var card = new Border
            {
                Background      = new SolidColorBrush(Color.FromRgb(30, 41, 59)),
                BorderBrush     = isSearchResult
                    ? new SolidColorBrush(Color.FromRgb(233, 69, 96))
                    : new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                BorderThickness = new Thickness(1.5),
                CornerRadius    = new CornerRadius(7),
                Margin          = new Thickness(4),
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            var panel = new StackPanel();

            // If search result — show category path
            if (isSearchResult && !string.IsNullOrEmpty(searchCat))
            {
                panel.Children.Add(new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(15, 52, 96)),
                    Padding = new Thickness(6, 3, 6, 3),
                    Child = new TextBlock
                    {
                        Text = searchCat,
                        Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                        FontSize = 10, TextAlignment = TextAlignment.Center,
                        TextWrapping = TextWrapping.Wrap
                    }
                });
            }

            // Product name header
            panel.Children.Add(new Border
            {
                Background      = new SolidColorBrush(Color.FromRgb(15, 52, 96)),
                Padding         = new Thickness(6, 7, 6, 7),
                BorderBrush     = new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = new TextBlock
                {
                    Text          = flavor.Name,
                    Foreground    = Brushes.White,
                    FontWeight    = FontWeights.Bold,
                    FontSize      = 14,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping  = TextWrapping.Wrap
                }
            });

            // Size buttons — available sizes in S → R → L → XL → "-" order
            var sizeGrid = new Grid();

            // Sizes sort by position in SIZE_ORDER, and a size not listed there gets 99 and lands
            // after "-". Example: sizes L, S and M sort to S, L, M.
            var sorted = flavor.Sizes
                .OrderBy(kv =>
                {
                    int idx = Array.IndexOf(SIZE_ORDER, kv.Key);
                    return idx >= 0 ? idx : 99;
                })
                .ToList();

            // One equal column per available size
            for (int i = 0; i < sorted.Count; i++)
                sizeGrid.ColumnDefinitions.Add(new ColumnDefinition
                    { Width = new GridLength(1, GridUnitType.Star) });

            for (int i = 0; i < sorted.Count; i++)
            {
                var (sKey, sPrice) = sorted[i];
                // The Tag packs "productId|name|size|price", which BtnSize_Click splits back; the
                // id comes from SizeIds, so each size button carries its own product row.
                var sb = new Button
                {
                    // display "Add" for N size, else the key itself
                    Content             = sKey == "-" ? "Add" : sKey,
                    Style               = (Style)Resources["SizeBtn"],
                    Tag                 = $"{flavor.SizeIds[sKey]}|{flavor.Name}|{sKey}|{sPrice}",
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                sb.Click += BtnSize_Click;
                Grid.SetColumn(sb, i);
                sizeGrid.Children.Add(sb);
            }

            panel.Children.Add(sizeGrid);
            card.Child = panel;
            return card;
        }

        // ══════ ADD TO CART ══════
        private void BtnSize_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            var parts = btn.Tag?.ToString()?.Split('|');
            // A Tag with fewer than four parts is ignored and nothing is added.
            if (parts == null || parts.Length < 4) return;

            // ProductId is the id of the row for the size picked, so each size keeps its own
            // product.
            int     productId = int.Parse(parts[0]);
            string  name      = parts[1];
            string  size      = parts[2];
            decimal price     = decimal.Parse(parts[3]);
            // The cart key is name plus size, so clicking the same size again raises that line's
            // quantity while another size adds a new line; LoadOrderForEdit builds keys the same
            // way.
            string  key       = $"{name}|{size}";

            var existing = _cart.FirstOrDefault(i => i.Key == key);
            if (existing != null)
                existing.Quantity++;
            else
                _cart.Add(new OrderItem
                {
                    Key         = key,
                    ProductId   = productId,
                    ProductName = name,
                    Size        = size == "-" ? null : size,
                    Quantity    = 1,
                    UnitPrice   = price
                });

            // Refresh regenerates the item views so a changed Quantity on an existing line shows.
            CartItemsControl.Items.Refresh();
            CalculateTotals();
        }

        // ══════ CART ACTIONS ══════
        private void BtnCartQtyPlus_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                // Cart line buttons carry the item's Key in their Tag.
                var item = _cart.FirstOrDefault(i => i.Key == btn.Tag?.ToString());
                if (item != null) { item.Quantity++; CartItemsControl.Items.Refresh(); CalculateTotals(); }
            }
        }

        private void BtnCartQtyMinus_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                var item = _cart.FirstOrDefault(i => i.Key == btn.Tag?.ToString());
                if (item != null)
                {
                    // Minus on a line with quantity 1 brings it to 0 and removes the line.
                    item.Quantity--;
                    if (item.Quantity <= 0) _cart.Remove(item);
                    CartItemsControl.Items.Refresh(); CalculateTotals();
                }
            }
        }

        private void BtnCartRemove_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                var item = _cart.FirstOrDefault(i => i.Key == btn.Tag?.ToString());
                if (item != null) { _cart.Remove(item); CartItemsControl.Items.Refresh(); CalculateTotals(); }
            }
        }

        private void BtnClearCart_Click(object sender, RoutedEventArgs e)
        {
            // An empty cart returns at once with no confirmation.
            if (_cart.Count == 0) return;
            if (System.Windows.MessageBox.Show("Clear all items?", "TS POS",
                System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                ClearAll();
        }

        private void BtnEraseItem_Click(object sender, RoutedEventArgs e)
        {
            if (_cart.Count > 0)
            {
                // Removes the last line in the cart, which is the last distinct item added;
                // raising a quantity does not move a line.
                _cart.RemoveAt(_cart.Count - 1);
                CartItemsControl.Items.Refresh();
                CalculateTotals();
            }
        }

        private void ClearAll()
        {
            // Resets every per-order field, so the next save inserts a new order and draws a fresh
            // bill number.
            _cart.Clear();
            _editingOrderId = null;
            _billNo = 0;
            _selectedTable = "";
            _selectedRiderId = 0;
            _selectedRiderName = "";
            // Emptying the discount boxes fires TxtDisc_Changed, which recomputes totals.
            TxtDiscFixed.Text = ""; TxtDiscPct.Text = "";
            // Placeholders return with the grey brush; the name change fires
            // TxtCustomerName_TextChanged, which sees the placeholder and closes its popup.
            TxtCustomerName.Text = "Customer Name";
            TxtCustomerName.Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128));
            TxtCustomerPhone.Text = "Phone Number";
            TxtCustomerPhone.Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128));
            TxtDeliveryAddress.Text = "Address";
            TxtDeliveryAddress.Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128));
            if (TxtCustStatus != null) TxtCustStatus.Visibility = Visibility.Collapsed;
            // Index 0 is the placeholder, whose SelectionChanged also clears the rider fields.
            if (CmbRider.Items.Count > 0) CmbRider.SelectedIndex = 0;
            // With _selectedTable now empty, no table button stays highlighted.
            RefreshTableButtons();
            CartItemsControl.Items.Refresh();
            CalculateTotals();
        }

        // ══════ DASHBOARD ══════
        private void RefreshDashboard()
        {
            // Any failure here is swallowed, and the dashboard tiles keep their previous text.
            try
            {
                DateTime today = DateTime.Today;
                // Counts cover orders created today; a null OrderStatus counts as Running. A SUM
                // over a CASE with no ELSE is null when no row matches, hence the ISNULL to 0.
                var dtd = DatabaseHelper.ExecuteQuery(@"
SELECT
  ISNULL(SUM(CASE WHEN OrderStatus='Completed' THEN TotalAmount END), 0) AS Sales,
  ISNULL(SUM(CASE WHEN OrderStatus='Completed' THEN 1 END), 0) AS Completed,
  ISNULL(SUM(CASE WHEN ISNULL(OrderStatus,'Running')='Running' THEN 1 END), 0) AS Running
FROM Orders
WHERE CAST(CreatedAt AS DATE) = @today",
                    new[] { new SqlParameter("@today", today) });
                if (dtd.Rows.Count > 0)
                {
                    var row = dtd.Rows[0];
                    TxtDashSales.Text   = $"Rs. {Convert.ToDecimal(row["Sales"]):N0}";
                    TxtDashOrders.Text  = Convert.ToInt32(row["Completed"]).ToString();
                    TxtDashRunning.Text = Convert.ToInt32(row["Running"]).ToString();
                }
                // Stock rows at or below their minimum count as low.
                int low = Convert.ToInt32(DatabaseHelper.ExecuteScalar(
                    "SELECT COUNT(1) FROM KitchenStock WHERE QuantityGrams <= MinQuantityGrams", null) ?? 0);
                TxtDashLowStock.Text = low.ToString();
            }
            catch { }
        }

        // ══════ DISCOUNT ══════
        private void TxtDisc_Changed(object sender, TextChangedEventArgs e) => CalculateTotals();

        private void CalculateTotals()
        {
            // The subtotal sums each item's TotalPrice.
            decimal sub = _cart.Sum(i => i.TotalPrice);
            decimal disc = 0;
            // A fixed discount takes priority over a percent one, and either is capped at the
            // subtotal. Example: subtotal 1000 and 10% gives a discount of 100.
            if (decimal.TryParse(TxtDiscFixed.Text, out decimal fix) && fix > 0)
                disc = Math.Min(fix, sub);
            else if (decimal.TryParse(TxtDiscPct.Text, out decimal pct) && pct > 0)
                disc = Math.Min(Math.Round(sub * pct / 100, 2), sub);
            decimal afterDisc = sub - disc;
            // GST is charged on the amount after discount. Example: subtotal 1000 with 10% off
            // leaves 900; with a GST setting of 5 the GST is 45 and the grand total 945.
            decimal gstAmt = Math.Round(afterDisc * _gstPercent / 100, 2);
            decimal grand = afterDisc + gstAmt;
            // N0 shows whole numbers, while the values themselves keep two decimals.
            TxtSubTotal.Text   = $"Rs. {sub:N0}";
            TxtDiscAmt.Text    = $"Rs. {disc:N0}";
            TxtGSTAmt.Text     = $"Rs. {gstAmt:N0}";
            TxtGrandTotal.Text = $"Rs. {grand:N0}";
        }

        // ══════ ORDER TYPE ══════
        private void BtnOrderType_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            // A button with no Tag falls back to Takeaway.
            SetOrderTypeUI(btn.Tag?.ToString() ?? "Takeaway");
        }

        private void SetOrderTypeUI(string type)
        {
            _orderType = type;
            // All three buttons reset before one is highlighted; a type other than Dine-In or
            // Delivery highlights Takeaway while _orderType keeps the string it was given.
            foreach (var b in new[] { BtnTakeaway, BtnDineIn, BtnDelivery })
            {
                b.Background = new SolidColorBrush(Color.FromRgb(55, 65, 81));
                b.Foreground = Brushes.White;
            }
            (type == "Dine-In" ? BtnDineIn : type == "Delivery" ? BtnDelivery : BtnTakeaway)
                .Background = new SolidColorBrush(Color.FromRgb(233, 69, 96));

            bool isDineIn   = type == "Dine-In";
            bool isDelivery = type == "Delivery";
            PanelCustomer.Visibility   = Visibility.Visible; // shown for every type
            PanelTablesRow.Visibility  = isDineIn  ? Visibility.Visible : Visibility.Collapsed;
            PanelRider.Visibility      = isDelivery ? Visibility.Visible : Visibility.Collapsed;

            // Leaving Dine-In drops the table, so a takeaway or delivery save carries no table.
            if (!isDineIn)
            {
                _selectedTable = "";
                RefreshTableButtons();
            }
            // Leaving Delivery drops the rider, so only delivery orders save a RiderId.
            if (!isDelivery)
            {
                _selectedRiderId = 0;
                _selectedRiderName = "";
                // The dropdown goes back to its placeholder too, so it never shows a dropped rider.
                if (CmbRider.Items.Count > 0) CmbRider.SelectedIndex = 0;
            }
        }

        // ══════ TABLES (inline grid) ══════
        private void RefreshTableButtons()
        {
            // Buttons match tables through the number in their Tag; the selected table is
            // highlighted even when occupied, occupied tables come next, and the rest get the
            // normal brush.
            foreach (Button b in TablesPanel.Children)
            {
                string tNum = b.Tag?.ToString() ?? "";
                var dt      = _tables.FirstOrDefault(x => x.TableNumber == tNum);
                b.Background = tNum == _selectedTable
                    ? new SolidColorBrush(Color.FromRgb(233, 69, 96))
                    : dt?.IsOccupied == true
                        ? new SolidColorBrush(Color.FromRgb(124, 45, 18))
                        : new SolidColorBrush(Color.FromRgb(55, 65, 81));
            }
        }

        public void LoadTables()
        {
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT TableId, TableNumber, IsOccupied FROM DiningTables ORDER BY TableNumber");
            // Both the list and the buttons are rebuilt, so a reload after a save shows the
            // occupancy now in the database.
            _tables.Clear();
            TablesPanel.Children.Clear();
            foreach (DataRow row in dt.Rows)
                _tables.Add(new DiningTable {
                    TableId      = (int)row["TableId"],
                    TableNumber  = row["TableNumber"].ToString()!,
                    IsOccupied   = (bool)row["IsOccupied"]
                });

            // Sorted by the digits in each number, so "T2" comes before "T10" where string order
            // would reverse them; a number with no digits sorts as 0 and comes first, and ties
            // keep the query's order because OrderBy is stable.
            foreach (var t in _tables.OrderBy(t =>
                int.TryParse(new string(t.TableNumber.Where(char.IsDigit).ToArray()), out int n) ? n : 0).ToList())
            {
                var btn = new Button {
                    Content    = t.TableNumber,
                    Style      = (Style)Resources["CtrlBtn"],
                    Background = t.IsOccupied
                        ? new SolidColorBrush(Color.FromRgb(124, 45, 18))
                        : new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                    Foreground = Brushes.White,
                    FontSize   = 15,
                    Padding    = new Thickness(12, 8, 12, 8),
                    Margin     = new Thickness(4, 3, 4, 3),
                    Tag        = t.TableNumber
                };
                // A click only records the table number and repaints; the choice is stored only
                // when the order is saved.
                btn.Click += (s, ev) =>
                {
                    if (!(s is Button b)) return;
                    _selectedTable = b.Tag?.ToString() ?? "";
                    RefreshTableButtons();
                };
                TablesPanel.Children.Add(btn);
            }
        }

        // ══════ CUSTOMER FIELD PLACEHOLDER ══════
        private void TxtPlaceholder_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null) return;
            // The box's Tag holds its placeholder text; focus empties the box only while it still
            // shows that text.
            if (tb.Text == tb.Tag?.ToString())
            {
                tb.Text = "";
                tb.Foreground = Brushes.White;
            }
        }

        private void TxtPlaceholder_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null && string.IsNullOrWhiteSpace(tb.Text))
            {
                // A blank box gets its Tag text back as a grey placeholder.
                tb.Text = tb.Tag?.ToString() ?? "";
                tb.Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128));
            }
        }

        private void TxtDeliveryAddress_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtDeliveryAddress.Text))
            {
                TxtDeliveryAddress.Text = "Address";
                TxtDeliveryAddress.Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128));
            }
            // Auto-save once both phone and address are filled in
            string phone = TxtCustomerPhone.Text.Trim();
            string addr  = TxtDeliveryAddress.Text.Trim();
            // A phone shorter than 7 characters or still on its placeholder skips the save, and so
            // does an empty or placeholder address.
            if (phone == "Phone Number" || phone.Length < 7) return;
            if (addr == "Address" || string.IsNullOrWhiteSpace(addr)) return;
            string custName = TxtCustomerName.Text.Trim();
            if (custName == "Customer Name") custName = "";
            // Any exception from the save is swallowed, so leaving the field shows nothing on
            // failure.
            try { JaldaRo.Services.CustomerService.EnsureSaved(custName, phone, addr); }
            catch { }
        }

        // ══════ SAVE ══════
        private bool ValidateOrder()
        {
            // Checks run in order and stop at the first failure, showing one warning and, for
            // delivery fields, focusing the empty box.
            if (_cart.Count == 0)
            { System.Windows.MessageBox.Show("Cart is empty!", "TS POS", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); return false; }
            if (_orderType == "Dine-In" && string.IsNullOrEmpty(_selectedTable))
            { System.Windows.MessageBox.Show("Please select a table!", "Table Required", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); return false; }
            // Delivery needs name, phone and address; for the other types these fields are
            // optional.
            if (_orderType == "Delivery")
            {
                string dName  = TxtCustomerName.Text.Trim();
                string dPhone = TxtCustomerPhone.Text.Trim();
                string dAddr  = TxtDeliveryAddress.Text.Trim();
                if (string.IsNullOrWhiteSpace(dName) || dName == "Customer Name")
                { System.Windows.MessageBox.Show("Please enter Customer Name!", "Required", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); TxtCustomerName.Focus(); return false; }
                if (string.IsNullOrWhiteSpace(dPhone) || dPhone == "Phone Number")
                { System.Windows.MessageBox.Show("Please enter Phone Number!", "Required", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); TxtCustomerPhone.Focus(); return false; }
                if (string.IsNullOrWhiteSpace(dAddr) || dAddr == "Address")
                { System.Windows.MessageBox.Show("Please enter Delivery Address!", "Required", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); TxtDeliveryAddress.Focus(); return false; }
            }
            return true;
        }

        private void BtnSaveOrder_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateOrder()) return;

            decimal sub = _cart.Sum(i => i.TotalPrice);
            decimal.TryParse(TxtDiscFixed.Text, out decimal fix);
            decimal.TryParse(TxtDiscPct.Text, out decimal pct);
            // Same rules as CalculateTotals: a positive fixed amount wins, otherwise the percent,
            // each capped at the subtotal; text that does not parse reads as 0.
            decimal disc  = fix > 0 ? Math.Min(fix, sub) : pct > 0 ? Math.Min(Math.Round(sub * pct / 100, 2), sub) : 0;
            decimal gst   = Math.Round((sub - disc) * _gstPercent / 100, 2);
            decimal grand = sub - disc + gst;
            // Null when no table is selected or its number is not in _tables.
            int? tableId  = _tables.FirstOrDefault(t => t.TableNumber == _selectedTable)?.TableId;
            // Only new orders draw a bill number, unless a print already drew one for this cart.
            // Edits pass 0 and an empty OrderNumber to UpdateOrder.
            int billNo    = _editingOrderId != null ? 0 : _billNo > 0 ? _billNo : OrderService.GetNextBillNumber();

            // Example: bill 7 gives an order number ending in -007; D3 pads to three digits only,
            // so 1234 stays 1234. DiscountValue stores the typed amount for Fixed and the percent
            // for Percent.
            var order = new Order
            {
                OrderNumber     = _editingOrderId != null ? "" : $"CB-{DateTime.Now:yyyyMMdd}-{billNo:D3}",
                BillNumber      = billNo,
                OrderType       = _orderType,
                TableId         = tableId,
                TableNumber     = _selectedTable,
                CustomerName    = TxtCustomerName.Text    == "Customer Name" ? "" : TxtCustomerName.Text,
                CustomerPhone   = TxtCustomerPhone.Text   == "Phone Number"  ? "" : TxtCustomerPhone.Text,
                DeliveryAddress = TxtDeliveryAddress.Text == "Address"       ? "" : TxtDeliveryAddress.Text,
                RiderId         = _selectedRiderId <= 0 ? null : _selectedRiderId,
                RiderName       = _selectedRiderName,
                Items           = _cart.ToList(),
                SubTotal        = sub,
                DiscountType    = fix > 0 ? "Fixed" : pct > 0 ? "Percent" : null,
                DiscountValue   = fix > 0 ? fix : pct,
                DiscountAmount  = disc,
                GSTPercent      = _gstPercent,
                GSTAmount       = gst,
                TotalAmount     = grand,
                CreatedAt       = DateTime.Now
            };

            try
            {
                // Captured before the save call, since the slip decision below depends on whether
                // this was an insert.
                bool isNew = _editingOrderId == null;

                // Save order to DB
                if (_editingOrderId != null) OrderService.UpdateOrder(_editingOrderId.Value, order);
                else OrderService.SaveOrder(order);

                // Only print kitchen slip for NEW orders (not edits)
                if (isNew)
                {
                    // Slip errors are swallowed so a failed print does not undo or hide the
                    // completed save; the slip gets no customer name or order number.
                    try { PrintKitchenSlip(order.Items, _selectedTable, _orderType, "", ""); }
                    catch { }
                }

                System.Windows.MessageBox.Show($"Order saved!\nTotal: Rs. {grand:N0}",
                    "Saved", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                // Runs only after a successful save; on an exception the cart and edit state stay
                // as they were for another try.
                ClearAll(); LoadTables(); RefreshDashboard();
            }
            catch (Exception ex)
            { System.Windows.MessageBox.Show("Error: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); }
        }

        // ══════ LOAD FOR EDIT ══════
        public void LoadOrderForEdit(int orderId, List<OrderItem> items,
            decimal discAmt, string orderType)
        {
            // ClearAll nulls _editingOrderId, so the id is set only after it.
            ClearAll(); _editingOrderId = orderId;
            // Keys are rebuilt as name|size with "-" for a null size, matching BtnSize_Click, so
            // adding the same product and size raises the loaded line.
            foreach (var item in items) { item.Key = item.ProductName + "|" + (item.Size ?? "-"); _cart.Add(item); }
            // The discount comes back as a fixed amount, so the totals reproduce the saved
            // discount however it was first entered.
            if (discAmt > 0) TxtDiscFixed.Text = discAmt.ToString();
            SetOrderTypeUI(orderType);
            CartItemsControl.Items.Refresh(); CalculateTotals();
            System.Windows.MessageBox.Show($"Order #{orderId} loaded for editing.", "Edit Mode",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        // ══════ PRINT ══════
        private void BtnKitchenSlip_Click(object sender, RoutedEventArgs e)
        {
            // Same checks as a save, so no slip prints for an empty cart, a dine-in order without
            // a table or a delivery without customer details.
            if (!ValidateOrder()) return;
            PrintKitchenSlip(_cart.ToList(), _selectedTable, _orderType, "", "");
        }

        public static void PrintKitchenSlip(List<OrderItem> items,
            string tableNum, string orderType, string customerName = "", string orderNumber = "")
        {
            using var pd = new System.Drawing.Printing.PrintDocument();
            // PaperSize is given in hundredths of an inch, so 300 by 600 is a 3 × 6 inch receipt.
            // Past about twenty lines the page grows by each line's 22, so no line is cut off.
            pd.DefaultPageSettings.PaperSize = new PaperSize("Receipt", 300, Math.Max(600, 180 + items.Count * 22));

            // The printer name setting is used only when an installed printer has that name,
            // compared ignoring case; otherwise the default printer prints.
            var thermal = JaldaRo.Helpers.DatabaseHelper.ExecuteScalar(
                "SELECT SettingValue FROM Settings WHERE SettingKey='ThermalPrinterName'", null)?.ToString() ?? "";
            if (!string.IsNullOrWhiteSpace(thermal))
            {
                bool found = false;
                foreach (string p in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                    if (string.Equals(p, thermal, StringComparison.OrdinalIgnoreCase)) { found = true; break; }
                if (found) pd.PrinterSettings.PrinterName = thermal;
            }

            pd.PrintPage += (s, ev) =>
            {
                // Draws top to bottom, moving y by each line's height. Example with no order
                // number, no customer and 3 items: header 26, time 16, type 18 and rule 14 put the
                // first item at y 84, the items end at 150, and END starts at 182.
                var g = ev.Graphics!; float x = 10, y = 10, w = 270;
                using var fb = new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Bold);
                using var fm = new System.Drawing.Font("Arial", 11, System.Drawing.FontStyle.Bold);
                using var fn = new System.Drawing.Font("Arial", 10);
                var br = System.Drawing.Brushes.Black;
                using var cs = new System.Drawing.StringFormat { Alignment = System.Drawing.StringAlignment.Center };

                g.DrawString("*** KITCHEN ORDER ***", fb, br, new System.Drawing.RectangleF(x, y, w, 22), cs);
                y += 26;
                if (!string.IsNullOrWhiteSpace(orderNumber))
                {
                    g.DrawString(orderNumber, fm, br, new System.Drawing.RectangleF(x, y, w, 18), cs);
                    y += 20;
                }
                g.DrawString($"Time: {DateTime.Now:hh:mm tt  dd-MMM-yyyy}", fn, br, x, y);
                y += 16;
                g.DrawString("Type: " + orderType + (!string.IsNullOrEmpty(tableNum) ? "   Table: " + tableNum : ""), fm, br, x, y);
                y += 18;
                // The literal name placeholder counts as no customer.
                if (!string.IsNullOrWhiteSpace(customerName) && customerName != "Customer Name")
                {
                    g.DrawString("Customer: " + customerName, fn, br, x, y);
                    y += 16;
                }
                g.DrawString(new string('-', 40), fn, br, x, y);
                y += 14;

                foreach (var item in items)
                {
                    g.DrawString($"{item.Quantity}x  {item.DisplayName}", fb, br, x, y);
                    y += 22;
                }

                g.DrawString(new string('-', 40), fn, br, x, y); y += 14;
                // Counts units, not lines: 2 pizzas and 3 drinks print 5.
                g.DrawString($"Total Items: {items.Sum(i => i.Quantity)}", fm, br, x, y); y += 18;
                g.DrawString("*** END ***", fm, br, new System.Drawing.RectangleF(x, y, w, 22), cs);
            };
            // A printing failure shows a warning and does not propagate to the caller.
            try { pd.Print(); }
            catch (Exception ex) { System.Windows.MessageBox.Show("Print error: " + ex.Message + "\n\nPlease check the printer name in Admin Settings.", "Print Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); }
        }

        private void BtnPrintBill_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateOrder()) return;

            decimal sub  = _cart.Sum(i => i.TotalPrice);
            decimal disc = 0;
            // Same totals as CalculateTotals, so the receipt matches the screen.
            if (decimal.TryParse(TxtDiscFixed.Text, out decimal fix) && fix > 0) disc = Math.Min(fix, sub);
            else if (decimal.TryParse(TxtDiscPct.Text, out decimal pct) && pct > 0) disc = Math.Min(Math.Round(sub * pct / 100, 2), sub);
            decimal gst   = Math.Round((sub - disc) * _gstPercent / 100, 2);
            decimal grand = sub - disc + gst;
            // A loaded order prints the number it was saved under. A new cart draws a number at its
            // first print and keeps it for reprints and for its save.
            var saved = _editingOrderId == null ? null : DatabaseHelper.ExecuteQuery(
                "SELECT OrderNumber, BillNumber FROM Orders WHERE OrderId=@id", new SqlParameter("@id", _editingOrderId.Value))
                .AsEnumerable().FirstOrDefault();
            // A new cart draws a number only at its first print, and _billNo keeps it until
            // ClearAll.
            if (_editingOrderId == null && _billNo == 0) _billNo = OrderService.GetNextBillNumber();
            // A loaded order uses its stored bill number; a new cart uses the drawn one.
            int billNo    = saved != null ? (int)saved["BillNumber"] : _billNo;

            var order = new Order
            {
                OrderNumber     = saved?["OrderNumber"].ToString() ?? $"CB-{DateTime.Now:yyyyMMdd}-{billNo:D3}",
                BillNumber      = billNo,
                OrderType       = _orderType,
                TableNumber     = _selectedTable,
                CustomerName    = TxtCustomerName.Text    == "Customer Name" ? "" : TxtCustomerName.Text,
                CustomerPhone   = TxtCustomerPhone.Text   == "Phone Number"  ? "" : TxtCustomerPhone.Text,
                DeliveryAddress = TxtDeliveryAddress.Text == "Address"       ? "" : TxtDeliveryAddress.Text,
                RiderId     = _selectedRiderId <= 0 ? null : _selectedRiderId,
                RiderName   = _selectedRiderName,
                Items       = _cart.ToList(),
                SubTotal    = sub,
                DiscountAmount = disc,
                GSTPercent     = _gstPercent,
                GSTAmount      = gst,
                TotalAmount    = grand,
                CreatedAt      = DateTime.Now
            };

            // The cash dialog gets the grand total; nothing prints unless it reports Confirmed.
            var dlg = new CashDialog(grand) { Owner = this };
            dlg.ShowDialog();

            if (dlg.Confirmed)
            {
                ReceiptService.PrintReceiptWithCash(order, dlg.CashReceived);

                // Auto-save/update customer record
                if (!string.IsNullOrWhiteSpace(order.CustomerPhone))
                    JaldaRo.Services.CustomerService.UpsertFromOrder(
                        order.CustomerName, order.CustomerPhone, order.DeliveryAddress, grand);

                // The drawer opens after the receipt and the customer update.
                ReceiptService.OpenCashDrawer();
            }
        }

        // ══════ NEW ORDER / EDIT / LOGOUT / ADMIN ══════
        private void BtnNewOrder_Click(object sender, RoutedEventArgs e)
        {
            // Asks only when the cart has items; answering No keeps everything.
            if (_cart.Count > 0 && System.Windows.MessageBox.Show(
                "Start new order? Cart will be cleared.", "TS POS",
                System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes) return;
            ClearAll();
        }

        private void BtnEditOrder_Click(object sender, RoutedEventArgs e)
        {
            new RunningOrdersWindow(this).ShowDialog();
        }

        /// <summary>
        /// Menu and riders reload after the admin window closes, so edits made there show at once.
        /// </summary>
        private void BtnAdmin_Click(object sender, RoutedEventArgs e)
        { new AdminWindow().ShowDialog(); LoadMenuFromDB(); LoadRiderDropdown(); }

        private void BtnCashDrawer_Click(object sender, RoutedEventArgs e)
            => ReceiptService.OpenCashDrawer();

        // ══════ CUSTOMER AUTO-SEARCH ══════
        private bool _suppressSugg = false;

        private void TxtCustomerName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // _suppressSugg stops text that code sets from reopening the popups.
            if (_suppressSugg || PopupCustName == null) return;
            string val = TxtCustomerName.Text.Trim();
            // Name suggestions need at least 2 characters.
            if (val == "Customer Name" || val.Length < 2) { PopupCustName.IsOpen = false; return; }
            ShowSuggestions(LbCustNameSugg, PopupCustName,
                JaldaRo.Services.CustomerService.SearchByName(val));
        }

        // Enter on phone: search + auto-save + status
        private void TxtCustomerPhone_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            PopupCustPhone.IsOpen = false;
            string phone = TxtCustomerPhone.Text.Trim();
            string name  = TxtCustomerName.Text.Trim();
            string addr  = TxtDeliveryAddress.Text.Trim();
            // A phone shorter than 7 characters, or the placeholder, ends the handler without
            // saving.
            if (phone == "Phone Number" || phone.Length < 7) return;
            if (name == "Customer Name")  name = "";
            if (addr == "Address")        addr = "";

            // Direct save
            try
            {
                // The customer is saved first and then read back by phone, so the status shows the
                // stored name and order count.
                JaldaRo.Services.CustomerService.EnsureSaved(name, phone, addr);
                var existing = JaldaRo.Services.CustomerService.GetByPhone(phone);
                if (existing != null)
                {
                    _suppressSugg = true;
                    // The stored name fills the box only when the cashier typed none.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        TxtCustomerName.Text = existing.Name;
                        TxtCustomerName.Foreground = Brushes.White;
                    }
                    _suppressSugg = false;
                    // An order count of 0 is reported as a newly saved customer.
                    SetCustStatus(
                        existing.TotalOrders == 0
                            ? $"✓  New customer saved: {existing.Name}"
                            : $"✓  Customer updated: {existing.Name}  (Orders: {existing.TotalOrders})",
                        "#4ade80");
                }
            }
            catch (Exception ex)
            {
                SetCustStatus("✗  Save failed: " + ex.Message, "#f87171");
            }

            // Focus moves on to the address, and Handled stops Enter from going further.
            TxtDeliveryAddress.Focus();
            e.Handled = true;
        }

        private void TxtCustomerPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suppressSugg || PopupCustPhone == null) return;
            string val = TxtCustomerPhone.Text.Trim();
            // Phone suggestions start at 3 characters.
            if (val == "Phone Number" || val.Length < 3) { PopupCustPhone.IsOpen = false; return; }
            ShowSuggestions(LbCustPhoneSugg, PopupCustPhone,
                JaldaRo.Services.CustomerService.SearchByPhone(val));
        }

        private void ShowSuggestions(System.Windows.Controls.ListBox lb,
            System.Windows.Controls.Primitives.Popup popup,
            List<JaldaRo.Services.CustomerInfo> results)
        {
            lb.Items.Clear();
            // An empty result still opens the popup with one item whose Customer is null, so the
            // cashier sees that nothing matched.
            if (results.Count == 0)
            {
                lb.Items.Add(new CustomerSuggItem
                    { Customer = null, Display = "No saved customer found" });
                popup.IsOpen = true;
                return;
            }
            foreach (var c in results)
                lb.Items.Add(new CustomerSuggItem
                    { Customer = c, Display = $"{c.Name}   |   {c.Phone}" });
            popup.IsOpen = true;
        }

        private void LbCustSugg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as System.Windows.Controls.ListBox;
            // Clearing SelectedItem below raises this event again with no selection, which this
            // check ends.
            if (!(lb?.SelectedItem is CustomerSuggItem csi)) return;
            var c = csi.Customer;
            // Picking the "no customer found" item only closes both popups.
            if (c == null) { PopupCustName.IsOpen = false; PopupCustPhone.IsOpen = false; return; }

            // All three boxes are filled with suggestions suppressed; a blank stored address
            // leaves the current address in place.
            _suppressSugg = true;
            TxtCustomerName.Text        = c.Name;
            TxtCustomerName.Foreground  = Brushes.White;
            TxtCustomerPhone.Text       = c.Phone;
            TxtCustomerPhone.Foreground = Brushes.White;
            if (!string.IsNullOrWhiteSpace(c.Address))
            {
                TxtDeliveryAddress.Text       = c.Address;
                TxtDeliveryAddress.Foreground = Brushes.White;
            }
            PopupCustName.IsOpen  = false;
            PopupCustPhone.IsOpen = false;
            // Clearing the selection lets the same customer be picked again later.
            lb.SelectedItem = null;
            _suppressSugg   = false;
            SetCustStatus($"✓  Existing customer: {c.Name}  (Orders: {c.TotalOrders})",
                "#4ade80");
        }

        private void TxtCustomerField_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as System.Windows.Controls.TextBox;
            // Popups close later, at Background priority, so a click on a suggestion is handled
            // first; each popup stays open while the pointer is over its list.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!LbCustNameSugg.IsMouseOver) PopupCustName.IsOpen  = false;
                if (!LbCustPhoneSugg.IsMouseOver) PopupCustPhone.IsOpen = false;

                // Only leaving the phone box looks the customer up.
                if (tb == TxtCustomerPhone)
                {
                    string phone = TxtCustomerPhone.Text.Trim();
                    if (phone.Length >= 7 && phone != "Phone Number")
                    {
                        // Typed name and address are read before the fill below overwrites them.
                        string cName = TxtCustomerName.Text.Trim();
                        string cAddr = TxtDeliveryAddress.Text.Trim();
                        if (cName == "Customer Name") cName = "";
                        if (cAddr == "Address")       cAddr = "";

                        var existing = JaldaRo.Services.CustomerService.GetByPhone(phone);
                        if (existing != null)
                        {
                            // Auto-fill name + address from DB
                            _suppressSugg = true;
                            // The stored name always replaces the typed one in the box; the stored
                            // address does so only when it is not blank.
                            TxtCustomerName.Text        = existing.Name;
                            TxtCustomerName.Foreground  = Brushes.White;
                            if (!string.IsNullOrWhiteSpace(existing.Address))
                            {
                                TxtDeliveryAddress.Text        = existing.Address;
                                TxtDeliveryAddress.Foreground  = Brushes.White;
                            }
                            _suppressSugg = false;
                            // Typed values are saved only when the cashier entered a name or an
                            // address.
                            if (!string.IsNullOrWhiteSpace(cName) || !string.IsNullOrWhiteSpace(cAddr))
                                JaldaRo.Services.CustomerService.EnsureSaved(cName, phone, cAddr);
                            var updated = JaldaRo.Services.CustomerService.GetByPhone(phone);
                            // The status shows the reread name but the order count from before the
                            // save.
                            SetCustStatus($"✓  Existing customer: {updated?.Name ?? existing.Name}  (Orders: {existing.TotalOrders})",
                                "#4ade80");
                        }
                        else
                        {
                            // NEW customer — save immediately
                            try
                            {
                                // A phone with no stored customer is saved at once, even with no
                                // name or address.
                                JaldaRo.Services.CustomerService.EnsureSaved(cName, phone, cAddr);
                                SetCustStatus("✓  New customer saved: " + (string.IsNullOrWhiteSpace(cName) ? phone : cName), "#4ade80");
                            }
                            catch (Exception ex)
                            {
                                SetCustStatus("✗  Save failed: " + ex.Message, "#f87171");
                            }
                        }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Background);

            // This runs now, before the deferred work, so that work sees the placeholder and
            // treats it as empty.
            if (tb != null && string.IsNullOrWhiteSpace(tb.Text))
            {
                tb.Text = tb.Tag?.ToString() ?? "";
                tb.Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128));
            }
        }

        private void SetCustStatus(string message, string hexColor)
        {
            // Does nothing when the status label is absent.
            if (TxtCustStatus == null) return;
            TxtCustStatus.Text       = message;
            // The hex string is turned into a Color for the status brush.
            TxtCustStatus.Foreground = new SolidColorBrush(
                (Color)System.Windows.Media.ColorConverter.ConvertFromString(hexColor));
            TxtCustStatus.Visibility = Visibility.Visible;
        }

        private void BtnReports_Click(object sender, RoutedEventArgs e)
        { new ReportsWindow { Owner = this }.ShowDialog(); }

        private void BtnDayClose_Click(object sender, RoutedEventArgs e)
        { new DayCloseWindow { Owner = this }.ShowDialog(); }

        private void BtnSummary_Click(object sender, RoutedEventArgs e)
        { new DailySummaryWindow { Owner = this }.ShowDialog(); }

        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            // The session ends first, then a fresh login window opens before this one closes.
            AuthService.Logout();
            new LoginWindow().Show();
            Close();
        }
    }
}
