/*
 * Reads and writes customer rows in the Customers table, using the trimmed phone number as the
 * lookup key. The two save paths, UpsertFromOrder and EnsureSaved, both look the phone up through
 * GetByPhone first and then insert or update; they differ only in whether the order counters move.
 * The two search methods return at most eight prefix matches, ranked by order count. GetAll
 * returns a raw DataTable for reporting, while the other readers turn each row into a CustomerInfo
 * through Map.
 */
using System;
using System.Collections.Generic;
using JaldaRo.Helpers;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Services
{
    public static class CustomerService
    {
        // ── Lookup by exact phone ─────────────────────────────
        public static CustomerInfo GetByPhone(string phone)
        {
            // A blank or null phone returns null without a query. The phone is trimmed, so " 0300
            // " and "0300" find the same row. If several rows share a phone, only the first one
            // returned is mapped.
            if (string.IsNullOrWhiteSpace(phone)) return null;
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT * FROM Customers WHERE Phone=@p",
                new SqlParameter("@p", phone.Trim()));
            return dt.Rows.Count == 0 ? null : Map(dt.Rows[0]);
        }

        // ── Upsert — called by MainWindow after a sale ────────
        //   Inserts if phone is new; updates name/address if provided.
        //   Increments TotalOrders and TotalSpent.
        public static void UpsertFromOrder(string name, string phone,
            string address, decimal orderTotal)
        {
            // Without a phone there is no key, so the sale is not recorded against any customer.
            if (string.IsNullOrWhiteSpace(phone)) return;

            name    = name?.Trim()    ?? "";
            phone   = phone.Trim();
            address = address?.Trim() ?? "";

            var existing = GetByPhone(phone);

            // A new phone starts at one order, with the order total as its spend. A blank name is
            // stored as "Customer" so the row always has a display name.
            if (existing == null)
            {
                DatabaseHelper.ExecuteNonQuery(@"
INSERT INTO Customers (Name, Phone, Address, TotalOrders, TotalSpent)
VALUES (@n, @ph, @a, 1, @t)",
                    new SqlParameter("@n",  string.IsNullOrWhiteSpace(name) ? "Customer" : name),
                    new SqlParameter("@ph", phone),
                    new SqlParameter("@a",  address),
                    new SqlParameter("@t",  orderTotal));
            }
            else
            {
                // The counters are incremented in SQL rather than from the values read, and an
                // empty name or address keeps the stored one. Example: a customer with 3 orders
                // and 1200 spent who places a 450 order ends at 4 orders and 1650 spent.
                DatabaseHelper.ExecuteNonQuery(@"
UPDATE Customers SET
    TotalOrders = TotalOrders + 1,
    TotalSpent  = TotalSpent + @t,
    Address     = CASE WHEN @a <> '' THEN @a ELSE Address END,
    Name        = CASE WHEN @n <> '' THEN @n ELSE Name END
WHERE Phone=@ph",
                    new SqlParameter("@t",  orderTotal),
                    new SqlParameter("@a",  address),
                    new SqlParameter("@n",  name),
                    new SqlParameter("@ph", phone));
            }
        }

        // ── Manual add / update (no order count change) ───────
        public static void EnsureSaved(string name, string phone, string address)
        {
            if (string.IsNullOrWhiteSpace(phone)) return;
            name = name?.Trim() ?? ""; phone = phone.Trim(); address = address?.Trim() ?? "";

            var existing = GetByPhone(phone);
            // Same insert-or-update as UpsertFromOrder, but new rows start at zero orders and zero
            // spent, and updates leave both counters alone.
            if (existing == null)
                DatabaseHelper.ExecuteNonQuery(@"
INSERT INTO Customers (Name, Phone, Address, TotalOrders, TotalSpent)
VALUES (@n, @ph, @a, 0, 0)",
                    new SqlParameter("@n",  string.IsNullOrWhiteSpace(name) ? "Customer" : name),
                    new SqlParameter("@ph", phone),
                    new SqlParameter("@a",  address));
            else
                DatabaseHelper.ExecuteNonQuery(@"
UPDATE Customers SET
    Address = CASE WHEN @a <> '' THEN @a ELSE Address END,
    Name    = CASE WHEN @n <> '' THEN @n ELSE Name END
WHERE Phone=@ph",
                    new SqlParameter("@a",  address),
                    new SqlParameter("@n",  name),
                    new SqlParameter("@ph", phone));
        }

        // ── Autocomplete search ───────────────────────────────
        public static List<CustomerInfo> SearchByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return new List<CustomerInfo>();
            // The trailing % makes this a prefix match: "Ali" matches "Alina" but not "Bali".
            // Frequent customers come first, capped at eight rows.
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT TOP 8 * FROM Customers WHERE Name LIKE @s ORDER BY TotalOrders DESC",
                new SqlParameter("@s", name.Trim() + "%"));
            var list = new List<CustomerInfo>();
            foreach (System.Data.DataRow r in dt.Rows) list.Add(Map(r));
            return list;
        }

        public static List<CustomerInfo> SearchByPhone(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone)) return new List<CustomerInfo>();
            // Same prefix matching on the phone column, so typing the start of a number narrows
            // the list.
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT TOP 8 * FROM Customers WHERE Phone LIKE @s ORDER BY TotalOrders DESC",
                new SqlParameter("@s", phone.Trim() + "%"));
            var list = new List<CustomerInfo>();
            foreach (System.Data.DataRow r in dt.Rows) list.Add(Map(r));
            return list;
        }

        // ── Reporting ─────────────────────────────────────────
        public static System.Data.DataTable GetAll(string search = "")
        {
            // With no search text, every customer is returned, most orders first and newest first
            // among ties. Otherwise the % on both sides matches the text anywhere in the name or
            // the phone.
            if (string.IsNullOrWhiteSpace(search))
                return DatabaseHelper.ExecuteQuery(
                    "SELECT * FROM Customers ORDER BY TotalOrders DESC, CreatedAt DESC");
            return DatabaseHelper.ExecuteQuery(
                "SELECT * FROM Customers WHERE Name LIKE @s OR Phone LIKE @s ORDER BY TotalOrders DESC",
                new SqlParameter("@s", "%" + search.Trim() + "%"));
        }

        // ── Map ───────────────────────────────────────────────
        private static CustomerInfo Map(System.Data.DataRow r) => new CustomerInfo
        {
            CustomerId       = (int)   r["CustomerId"],
            Name             = r["Name"].ToString(),
            Phone            = r["Phone"].ToString(),
            Address          = r["Address"]?.ToString() ?? "",
            TotalOrders      = (int)   r["TotalOrders"],
            TotalSpent       = (decimal) r["TotalSpent"],
            CreatedAt        = (DateTime)r["CreatedAt"],
        };
    }
}
