/*
 * Keeps the current user's permission keys in one static set and answers permission checks from
 * it, with admins passing every check. LoadForCurrentUser must run once AuthService has a user,
 * and Clear empties the set on logout. Until a load runs, the set holds whatever the last load
 * left. SyncCategoryPermissions seeds the Permissions table with a "menu_" key for each top-level
 * category plus a fixed list of feature keys. HasCategoryAccess builds the same "menu_" key to
 * check.
 */
using JaldaRo.Helpers;
using JaldaRo.Models;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;

namespace JaldaRo.Services
{
    public static class PermissionService
    {
        /// <summary>
        /// One cache shared by every check. The default string comparer makes lookups
        /// case-sensitive, so "menu_Drinks" and "menu_drinks" are different keys.
        /// </summary>
        private static HashSet<string> _userPerms = new HashSet<string>();

        // Load permissions for a user
        public static void LoadForCurrentUser()
        {
            // Emptying first means a call with no logged-in user leaves none of the previous
            // user's keys behind.
            _userPerms.Clear();
            if (AuthService.CurrentUser == null) return;
            if (AuthService.IsAdmin)
            {
                // Admin gets ALL permissions
                var all = DatabaseHelper.ExecuteQuery("SELECT PermissionKey FROM Permissions");
                // For admins the set receives every defined key, though the checks below return
                // true for admins before they look at it.
                foreach (DataRow row in all.Rows)
                    _userPerms.Add(row["PermissionKey"].ToString());
                return;
            }
            // Load user-specific permissions
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT PermissionKey FROM UserPermissions WHERE UserId=@uid AND IsAllowed=1",
                new SqlParameter("@uid", AuthService.CurrentUser.UserId));
            // The query returns only rows with IsAllowed=1, so a row with IsAllowed=0 counts the
            // same as having no row.
            foreach (DataRow row in dt.Rows)
                _userPerms.Add(row["PermissionKey"].ToString());
        }

        // Check if current user has a permission
        public static bool Has(string permissionKey)
        {
            // The null-user test comes before the admin test, so a logged-out session is refused
            // whatever IsAdmin reports.
            if (AuthService.CurrentUser == null) return false;
            if (AuthService.IsAdmin) return true; // Admin has all
            return _userPerms.Contains(permissionKey);
        }

        // Check if user has ANY of the given permissions
        public static bool HasAny(params string[] keys)
        {
            // Returns on the first key found; for a non-admin an empty key list gives false.
            // Unlike Has, there is no CurrentUser test, so the answer rests on the set's contents
            // alone.
            if (AuthService.IsAdmin) return true;
            foreach (var k in keys)
                if (_userPerms.Contains(k)) return true;
            return false;
        }

        // Check if user can access a category (by category name)
        public static bool HasCategoryAccess(string categoryName)
        {
            if (AuthService.IsAdmin) return true;
            // Example: "Drinks" is checked as "menu_Drinks", which must exactly match the key
            // SyncCategoryPermissions built from the same CategoryName.
            return _userPerms.Contains("menu_" + categoryName);
        }

        // Sync categories as permissions (called when categories change)
        public static void SyncCategoryPermissions()
        {
            // Only top-level categories get a key; subcategories get none of their own.
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT CategoryName FROM Categories WHERE ParentCategoryId IS NULL");
            foreach (DataRow row in dt.Rows)
            {
                string cat = row["CategoryName"].ToString();
                // Count-then-insert stops repeated syncs from adding duplicates. An existing key
                // keeps its old name and description, and a renamed category gets a new key while
                // the old one stays.
                string key = "menu_" + cat;
                // Insert if not exists
                int exists = (int)DatabaseHelper.ExecuteScalar(
                    "SELECT COUNT(*) FROM Permissions WHERE PermissionKey=@k",
                    new SqlParameter("@k", key));
                if (exists == 0)
                    DatabaseHelper.ExecuteNonQuery(
                        "INSERT INTO Permissions (PermissionKey, PermissionName, Description) VALUES (@k, @n, @d)",
                        new SqlParameter("@k", key),
                        new SqlParameter("@n", cat + " Menu"),
                        new SqlParameter("@d", cat + " category products access"));
            }
            // Also ensure system permissions exist
            EnsureFeaturePermissions();
        }

        /// <summary>
        /// Seeds the fixed feature keys with the same count-then-insert rule, so the names and
        /// descriptions below only take effect when a key is first inserted.
        /// </summary>
        private static void EnsureFeaturePermissions()
        {
            var features = new[]
            {
                ("can_give_discount",  "Give Discount",       "Can apply discounts on orders"),
                ("can_view_reports",   "View Reports",        "Can view orders and sales reports"),
                ("can_view_summary",   "View Summary",        "Can view daily summary"),
                ("can_edit_order",     "Edit Order",          "Can edit running orders"),
                ("can_print_bill",     "Print Bill",          "Can print bill"),
                ("can_print_kitchen",  "Kitchen Slip",        "Can print kitchen slip"),
                ("can_view_running",   "View Running Orders", "Can view running orders"),
                ("can_day_close",      "Day Close",           "Can open and print day close summary"),
                ("can_open_drawer",    "Open Cash Drawer",    "Can open the cash drawer manually"),
                ("can_view_admin",     "Admin Panel",         "Can open the admin settings panel"),
            };
            foreach (var (key, name, desc) in features)
            {
                int exists = (int)DatabaseHelper.ExecuteScalar(
                    "SELECT COUNT(*) FROM Permissions WHERE PermissionKey=@k",
                    new SqlParameter("@k", key));
                if (exists == 0)
                    DatabaseHelper.ExecuteNonQuery(
                        "INSERT INTO Permissions (PermissionKey, PermissionName, Description) VALUES (@k, @n, @d)",
                        new SqlParameter("@k", key),
                        new SqlParameter("@n", name),
                        new SqlParameter("@d", desc));
            }
        }

        // Clear on logout
        public static void Clear()
        {
            _userPerms.Clear();
        }
    }
}
