/*
 * Static SQL Server data access for orders, their line items, dining-table occupancy and a per-day
 * bill counter. SaveOrder and UpdateOrder each write the order row and its items in one
 * transaction. Before each item is inserted, EnsureProductId resolves its product id on that same
 * connection and transaction, and the table's occupied flag is set or cleared in the same
 * transaction. CloseOrder and CancelOrder change the status and free a dine-in table. Kitchen
 * stock work runs only after commit, outside the transaction. The three list readers share one
 * joined query shape and build orders through MapOrder.
 */
using Microsoft.Data.SqlClient;
using JaldaRo.Models;
using JaldaRo.Helpers;

namespace JaldaRo.Services
{
    public static class OrderService
    {
        /// <summary>
        /// Builds the number from a fixed prefix and the local clock down to the second. The result
        /// is fourteen digits in year, month, day, hour, minute, second order, so calls within the
        /// same second return the same string.
        /// </summary>
        public static string GenerateOrderNumber()
        {
            return "CB-" + DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// Keeps one BillCounter row per calendar day, so numbering starts again at 1 each day.
        /// When today's row holds LastBill 41, it is updated to 42 and 42 is returned. When there
        /// is no row yet, one is inserted with 1 and 1 is returned.
        /// </summary>
        public static int GetNextBillNumber()
        {
            // The day key is sent as a yyyy-MM-dd string, and the same string is used for both the
            // lookup and the insert.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            using var con = DatabaseHelper.GetConnection();
            con.Open();
            // The read and the write share one transaction, so an exception rolls back a partly
            // applied increment before it is rethrown.
            using var tran = con.BeginTransaction();
            try
            {
                // Get or create today's counter
                using var getCmd = new SqlCommand(
                    "SELECT CounterId, LastBill FROM BillCounter WHERE BillDate=@d", con, tran);
                getCmd.Parameters.AddWithValue("@d", today);
                using var r = getCmd.ExecuteReader();
                if (r.Read())
                {
                    // Direct casts expect int columns; any other stored type throws
                    // InvalidCastException.
                    int counterId = (int)r["CounterId"];
                    int lastBill  = (int)r["LastBill"];
                    // The reader must be closed before another command runs on this connection.
                    // Without that, SqlClient rejects the next command because an open reader
                    // still holds the connection.
                    r.Close();
                    int nextBill = lastBill + 1;
                    using var updateCmd = new SqlCommand(
                        "UPDATE BillCounter SET LastBill=@b WHERE CounterId=@id", con, tran);
                    updateCmd.Parameters.AddWithValue("@b",  nextBill);
                    updateCmd.Parameters.AddWithValue("@id", counterId);
                    updateCmd.ExecuteNonQuery();
                    tran.Commit();
                    return nextBill;
                }
                else
                {
                    // Closed here too, for the same reason, before the insert runs.
                    r.Close();
                    // First bill of the day
                    using var insertCmd = new SqlCommand(
                        "INSERT INTO BillCounter (BillDate, LastBill) VALUES (@d, 1)", con, tran);
                    insertCmd.Parameters.AddWithValue("@d", today);
                    insertCmd.ExecuteNonQuery();
                    tran.Commit();
                    return 1;
                }
            }
            catch { tran.Rollback(); throw; }
        }

        /// <summary>
        /// Resolve the ProductId for a cart item.
        /// Cart items may have ProductId = 0.
        /// We match by exact name first, then prefix match, so that
        /// "Chicken Burger" → "Chicken Burger - Regular".
        /// </summary>
        private static int EnsureProductId(OrderItem item, SqlConnection con, SqlTransaction tran)
        {
            // A positive id is only returned if a Products row with that id exists. Otherwise the
            // code falls through to the name lookup as if the id were 0.
            if (item.ProductId > 0)
            {
                // Verify it exists
                using var chkCmd = new SqlCommand("SELECT COUNT(1) FROM Products WHERE ProductId=@id", con, tran);
                chkCmd.Parameters.AddWithValue("@id", item.ProductId);
                if (Convert.ToInt32(chkCmd.ExecuteScalar()) > 0)
                    return item.ProductId;
            }

            // A null name becomes empty, so it throws the same error as a blank one.
            string name = item.ProductName ?? "";
            if (string.IsNullOrWhiteSpace(name))
                throw new Exception("Product name is empty.");

            // Match by exact name, then prefix
            using var findCmd = new SqlCommand(@"
SELECT TOP 1 ProductId FROM Products
WHERE LTRIM(RTRIM(ProductName))=@exact OR ProductName LIKE @prefix OR ProductName LIKE @contains
ORDER BY CASE WHEN LTRIM(RTRIM(ProductName))=@exact THEN 0 WHEN ProductName LIKE @prefix THEN 1 ELSE 2 END, LEN(ProductName)", con, tran);
            // Ranking in the query: trimmed exact matches first, then names starting with the
            // text, then names containing it, with shorter names first within each rank. For
            // "Burger" with products "Chicken Burger" and "Burger - Large", there is no exact
            // match, so the prefix match "Burger - Large" wins over the contains match.
            findCmd.Parameters.AddWithValue("@exact", name.Trim());
            findCmd.Parameters.AddWithValue("@prefix", name.Trim() + "%");
            findCmd.Parameters.AddWithValue("@contains", "%" + name.Trim() + "%");

            object result = findCmd.ExecuteScalar();
            if (result == null || result == DBNull.Value)
                throw new Exception("Product not found: " + name);

            // The resolved id is written back onto the caller's item. This is how the items later
            // handed to KitchenService carry real product ids.
            item.ProductId = Convert.ToInt32(result);
            return item.ProductId;
        }

        /// <summary>
        /// Inserts the order row, then each item, then marks the table. It returns the new OrderId
        /// taken from SCOPE_IDENTITY in the same batch.
        /// </summary>
        public static int SaveOrder(Order order)
        {
            using var con = DatabaseHelper.GetConnection();
            con.Open();
            using var tran = con.BeginTransaction();
            try
            {
                // This check sits inside the try, so a missing user rolls back the still-empty
                // transaction and rethrows.
                if (AuthService.CurrentUser == null)
                    throw new Exception("No logged-in user found.");

                var cmd = new SqlCommand(@"
INSERT INTO Orders
(OrderNumber,OrderType,TableId,CustomerName,CustomerPhone,DeliveryAddress,
 SubTotal,DiscountType,DiscountValue,DiscountAmount,GSTPercent,GSTAmount,
 TotalAmount,OrderStatus,UserId,Notes,RiderId,BillNumber)
VALUES
(@on,@ot,@tid,@cn,@cp,@da,@st,@dt,@dv,@da2,@gp,@ga,@ta,@os,@uid,@notes,@rid,@bn);
SELECT CAST(SCOPE_IDENTITY() AS INT);", con, tran);

                // A null order number is replaced by a generated one, and a null order type is
                // stored as "Takeaway".
                cmd.Parameters.AddWithValue("@on", order.OrderNumber ?? GenerateOrderNumber());
                cmd.Parameters.AddWithValue("@ot", order.OrderType ?? "Takeaway");
                // The cast to object gives both sides of ?? one type, so a null TableId becomes
                // DBNull.
                cmd.Parameters.AddWithValue("@tid", order.TableId ?? (object)DBNull.Value);
                // Blank or whitespace-only text fields are stored as NULL, not as empty strings.
                cmd.Parameters.AddWithValue("@cn", string.IsNullOrWhiteSpace(order.CustomerName) ? DBNull.Value : order.CustomerName);
                cmd.Parameters.AddWithValue("@cp", string.IsNullOrWhiteSpace(order.CustomerPhone) ? DBNull.Value : order.CustomerPhone);
                cmd.Parameters.AddWithValue("@da", string.IsNullOrWhiteSpace(order.DeliveryAddress) ? DBNull.Value : order.DeliveryAddress);
                cmd.Parameters.AddWithValue("@st", order.SubTotal);
                cmd.Parameters.AddWithValue("@dt", string.IsNullOrWhiteSpace(order.DiscountType) ? DBNull.Value : order.DiscountType);
                cmd.Parameters.AddWithValue("@dv", order.DiscountValue);
                cmd.Parameters.AddWithValue("@da2", order.DiscountAmount);
                cmd.Parameters.AddWithValue("@gp", order.GSTPercent);
                cmd.Parameters.AddWithValue("@ga", order.GSTAmount);
                cmd.Parameters.AddWithValue("@ta", order.TotalAmount);
                // Every newly saved order starts with status "Running".
                cmd.Parameters.AddWithValue("@os", "Running");
                cmd.Parameters.AddWithValue("@uid", AuthService.CurrentUser.UserId);
                cmd.Parameters.AddWithValue("@notes", string.IsNullOrWhiteSpace(order.Notes) ? DBNull.Value : order.Notes);
                cmd.Parameters.AddWithValue("@rid", order.RiderId.HasValue ? order.RiderId.Value : DBNull.Value);
                // The bill number is stored exactly as the order carries it; nothing here calls
                // GetNextBillNumber.
                cmd.Parameters.AddWithValue("@bn", order.BillNumber);

                // ExecuteScalar returns the first column of the batch's first result set, which is
                // the identity selected after the insert.
                int orderId = Convert.ToInt32(cmd.ExecuteScalar());

                // If any item's product cannot be resolved, the exception rolls back the whole
                // order, header included.
                foreach (var item in order.Items)
                {
                    // Resolve ProductId if 0
                    int resolvedProductId = EnsureProductId(item, con, tran);

                    var iCmd = new SqlCommand(@"
INSERT INTO OrderItems (OrderId,ProductId,ProductName,Size,Quantity,UnitPrice,TotalPrice)
VALUES (@oid,@pid,@pn,@sz,@qty,@up,@tp)", con, tran);
                    iCmd.Parameters.AddWithValue("@oid", orderId);
                    iCmd.Parameters.AddWithValue("@pid", resolvedProductId);
                    iCmd.Parameters.AddWithValue("@pn", item.ProductName ?? "");
                    iCmd.Parameters.AddWithValue("@sz", string.IsNullOrWhiteSpace(item.Size) ? DBNull.Value : item.Size);
                    iCmd.Parameters.AddWithValue("@qty", item.Quantity);
                    iCmd.Parameters.AddWithValue("@up", item.UnitPrice);
                    iCmd.Parameters.AddWithValue("@tp", item.TotalPrice);
                    iCmd.ExecuteNonQuery();
                }

                // The comparison is exact and case-sensitive, so only "Dine-In" marks a table.
                if (order.OrderType == "Dine-In")
                {
                    if (order.TableId.HasValue)
                    {
                        var tblCmd = new SqlCommand("UPDATE DiningTables SET IsOccupied=1 WHERE TableId=@tid", con, tran);
                        tblCmd.Parameters.AddWithValue("@tid", order.TableId.Value);
                        tblCmd.ExecuteNonQuery();
                    }
                }

                // Stock deduction below is outside the transaction. The committed order does not
                // depend on it, and it receives the items with resolved ids.
                tran.Commit();

                // COGS: deduct kitchen stock for recipe ingredients (after commit)
                KitchenService.TryDeductForOrder(order.Items);

                return orderId;
            }
            catch { tran.Rollback(); throw; }
        }

        /// <summary>
        /// Overwrites the header fields and replaces all items. OrderNumber, UserId and BillNumber
        /// are left as they were.
        /// </summary>
        public static void UpdateOrder(int orderId, Order order)
        {
            using var con = DatabaseHelper.GetConnection();
            con.Open();
            using var tran = con.BeginTransaction();
            try
            {
                // The previous table and type are read before the overwrite, so occupancy can move
                // from the old table to the new one. If no row matches, oldType stays empty and no
                // table is freed.
                int? oldTableId = null;
                string oldType = "";
                using (var chk = new SqlCommand("SELECT TOP 1 TableId,OrderType FROM Orders WHERE OrderId=@id", con, tran))
                {
                    chk.Parameters.AddWithValue("@id", orderId);
                    using var r = chk.ExecuteReader();
                    if (r.Read())
                    {
                        oldTableId = r["TableId"] == DBNull.Value ? null : Convert.ToInt32(r["TableId"]);
                        oldType = r["OrderType"]?.ToString() ?? "";
                    }
                }

                var cmd = new SqlCommand(@"
UPDATE Orders SET
 OrderType=@ot,TableId=@tid,CustomerName=@cn,CustomerPhone=@cp,DeliveryAddress=@da,
 SubTotal=@st,DiscountType=@dt,DiscountValue=@dv,DiscountAmount=@da2,
 GSTPercent=@gp,GSTAmount=@ga,TotalAmount=@ta,OrderStatus=@os,Notes=@notes,
 RiderId=@rid
WHERE OrderId=@id", con, tran);
                cmd.Parameters.AddWithValue("@ot", order.OrderType ?? "Takeaway");
                cmd.Parameters.AddWithValue("@tid", order.TableId ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@cn", string.IsNullOrWhiteSpace(order.CustomerName) ? DBNull.Value : order.CustomerName);
                cmd.Parameters.AddWithValue("@cp", string.IsNullOrWhiteSpace(order.CustomerPhone) ? DBNull.Value : order.CustomerPhone);
                cmd.Parameters.AddWithValue("@da", string.IsNullOrWhiteSpace(order.DeliveryAddress) ? DBNull.Value : order.DeliveryAddress);
                cmd.Parameters.AddWithValue("@st", order.SubTotal);
                cmd.Parameters.AddWithValue("@dt", string.IsNullOrWhiteSpace(order.DiscountType) ? DBNull.Value : order.DiscountType);
                cmd.Parameters.AddWithValue("@dv", order.DiscountValue);
                cmd.Parameters.AddWithValue("@da2", order.DiscountAmount);
                cmd.Parameters.AddWithValue("@gp", order.GSTPercent);
                cmd.Parameters.AddWithValue("@ga", order.GSTAmount);
                cmd.Parameters.AddWithValue("@ta", order.TotalAmount);
                // Saving an edit sets the status back to "Running".
                cmd.Parameters.AddWithValue("@os", "Running");
                cmd.Parameters.AddWithValue("@notes", string.IsNullOrWhiteSpace(order.Notes) ? DBNull.Value : order.Notes);
                cmd.Parameters.AddWithValue("@rid", order.RiderId.HasValue ? order.RiderId.Value : DBNull.Value);
                cmd.Parameters.AddWithValue("@id", orderId);
                cmd.ExecuteNonQuery();

                // Items are replaced by deleting them all and inserting the new list, not by
                // matching rows one to one.
                var delItems = new SqlCommand("DELETE FROM OrderItems WHERE OrderId=@id", con, tran);
                delItems.Parameters.AddWithValue("@id", orderId);
                delItems.ExecuteNonQuery();

                foreach (var item in order.Items)
                {
                    // Resolve ProductId if 0
                    int resolvedProductId = EnsureProductId(item, con, tran);

                    var iCmd = new SqlCommand(@"
INSERT INTO OrderItems (OrderId,ProductId,ProductName,Size,Quantity,UnitPrice,TotalPrice)
VALUES (@oid,@pid,@pn,@sz,@qty,@up,@tp)", con, tran);
                    iCmd.Parameters.AddWithValue("@oid", orderId);
                    iCmd.Parameters.AddWithValue("@pid", resolvedProductId);
                    iCmd.Parameters.AddWithValue("@pn", item.ProductName ?? "");
                    iCmd.Parameters.AddWithValue("@sz", string.IsNullOrWhiteSpace(item.Size) ? DBNull.Value : item.Size);
                    iCmd.Parameters.AddWithValue("@qty", item.Quantity);
                    iCmd.Parameters.AddWithValue("@up", item.UnitPrice);
                    iCmd.Parameters.AddWithValue("@tp", item.TotalPrice);
                    iCmd.ExecuteNonQuery();
                }

                // Moving a dine-in order from table 3 to table 5 frees table 3 here and occupies
                // table 5 below. Keeping table 3 skips the free and just sets table 3 occupied
                // again.
                if (oldType == "Dine-In" && oldTableId.HasValue && (order.TableId == null || order.TableId != oldTableId.Value))
                {
                    var freeCmd = new SqlCommand("UPDATE DiningTables SET IsOccupied=0 WHERE TableId=@tid", con, tran);
                    freeCmd.Parameters.AddWithValue("@tid", oldTableId.Value);
                    freeCmd.ExecuteNonQuery();
                }
                if (order.OrderType == "Dine-In" && order.TableId.HasValue)
                {
                    var occCmd = new SqlCommand("UPDATE DiningTables SET IsOccupied=1 WHERE TableId=@tid", con, tran);
                    occCmd.Parameters.AddWithValue("@tid", order.TableId.Value);
                    occCmd.ExecuteNonQuery();
                }

                tran.Commit();
            }
            catch { tran.Rollback(); throw; }
        }

        /// <summary>
        /// Marks the order Completed and frees its table when it was dine-in with a table. An
        /// unknown id updates no rows and raises no error.
        /// </summary>
        public static void CloseOrder(int orderId)
        {
            using var con = DatabaseHelper.GetConnection();
            con.Open();
            using var tran = con.BeginTransaction();
            try
            {
                int? tableId = null;
                string orderType = "";
                // Type and table are read before the status update, in the same transaction, to
                // decide whether a table must be freed.
                using (var chk = new SqlCommand("SELECT TOP 1 TableId,OrderType FROM Orders WHERE OrderId=@id", con, tran))
                {
                    chk.Parameters.AddWithValue("@id", orderId);
                    using var r = chk.ExecuteReader();
                    if (r.Read())
                    {
                        tableId = r["TableId"] == DBNull.Value ? null : Convert.ToInt32(r["TableId"]);
                        orderType = r["OrderType"]?.ToString() ?? "";
                    }
                }

                var cmd = new SqlCommand("UPDATE Orders SET OrderStatus='Completed' WHERE OrderId=@id", con, tran);
                cmd.Parameters.AddWithValue("@id", orderId);
                cmd.ExecuteNonQuery();

                if (orderType == "Dine-In" && tableId.HasValue)
                {
                    var tblCmd = new SqlCommand("UPDATE DiningTables SET IsOccupied=0 WHERE TableId=@tid", con, tran);
                    tblCmd.Parameters.AddWithValue("@tid", tableId.Value);
                    tblCmd.ExecuteNonQuery();
                }

                tran.Commit();
            }
            catch { tran.Rollback(); throw; }
        }

        /// <summary>
        /// Marks the order Cancelled with reason, user and server time, frees a dine-in table, and
        /// then adjusts kitchen stock after commit.
        /// </summary>
        public static void CancelOrder(int orderId, string reason, string cancelledBy)
        {
            using var con = DatabaseHelper.GetConnection();
            con.Open();
            using var tran = con.BeginTransaction();
            try
            {
                int? tableId   = null;
                string orderType = "";
                using (var chk = new SqlCommand("SELECT TOP 1 TableId,OrderType FROM Orders WHERE OrderId=@id", con, tran))
                {
                    chk.Parameters.AddWithValue("@id", orderId);
                    using var r = chk.ExecuteReader();
                    if (r.Read())
                    {
                        tableId   = r["TableId"] == DBNull.Value ? null : Convert.ToInt32(r["TableId"]);
                        orderType = r["OrderType"]?.ToString() ?? "";
                    }
                }

                var cmd = new SqlCommand(@"
UPDATE Orders SET OrderStatus='Cancelled', CancelReason=@reason, CancelledBy=@by, CancelledAt=GETDATE()
WHERE OrderId=@id", con, tran);
                cmd.Parameters.AddWithValue("@id", orderId);
                // A null reason or user is stored as NULL; empty strings are kept as they are.
                cmd.Parameters.AddWithValue("@reason", reason == null ? DBNull.Value : reason);
                cmd.Parameters.AddWithValue("@by",     cancelledBy == null ? DBNull.Value : cancelledBy);
                cmd.ExecuteNonQuery();

                if (orderType == "Dine-In" && tableId.HasValue)
                {
                    var tblCmd = new SqlCommand("UPDATE DiningTables SET IsOccupied=0 WHERE TableId=@tid", con, tran);
                    tblCmd.Parameters.AddWithValue("@tid", tableId.Value);
                    tblCmd.ExecuteNonQuery();
                }

                // The stock handling below runs only after the cancellation is committed, so its
                // failures cannot undo the cancellation.
                tran.Commit();

                // ── KITCHEN STOCK: Restore deducted items OR log wastage if not deducted ──
                bool wasDeducted = reason != null && (
                    reason.StartsWith("Kitchen Issue", StringComparison.OrdinalIgnoreCase) ||
                    reason.StartsWith("Out of Stock",  StringComparison.OrdinalIgnoreCase) ||
                    reason.StartsWith("Duplicate Order",StringComparison.OrdinalIgnoreCase));

                // Items are read back through GetOrderItems, and the empty catch below swallows
                // any stock error, so the caller never sees one.
                try
                {
                    var cancelledItems = GetOrderItems(orderId);
                    foreach (var item in cancelledItems)
                    {
                        // A missing size is looked up as an empty string. Products without a
                        // recipe or with an empty recipe are skipped.
                        var recipe = RecipeService.GetByProduct(item.ProductId, item.Size ?? "");
                        if (recipe == null || recipe.Items.Count == 0) continue;
                        foreach (var ri in recipe.Items)
                        {
                            // The ingredient amount per unit is multiplied by the ordered
                            // quantity: 120 grams times 3 gives 360. The same figure is used for
                            // both restore and wastage.
                            decimal restoreQty = ri.QuantityGrams * item.Quantity;
                            if (wasDeducted)
                            {
                                // Stock was deducted — restore it
                                KitchenService.RestoreStock(ri.KitchenStockId, restoreQty);
                            }
                            else
                            {
                                // Stock was not deducted — log cancelled-order wastage
                                KitchenService.LogWastageRecord(
                                    ri.KitchenStockId, ri.ItemName, restoreQty,
                                    "Order Cancelled", "Order cancelled — " + reason, cancelledBy);
                            }
                        }
                    }
                }
                catch { /* stock restore is best-effort */ }
            }
            catch { tran.Rollback(); throw; }
        }

        /// <summary>
        /// A NULL status counts as running. The LEFT JOINs keep orders that have no table or rider,
        /// and results come newest first.
        /// </summary>
        public static List<Order> GetRunningOrders()
        {
            var list = new List<Order>();
            var rows = DatabaseHelper.ExecuteQuery(@"
SELECT o.*,t.TableNumber,r.Name AS RiderName FROM Orders o
LEFT JOIN DiningTables t ON o.TableId=t.TableId
LEFT JOIN Riders r ON o.RiderId=r.RiderId
WHERE ISNULL(o.OrderStatus,'Running')='Running'
ORDER BY o.CreatedAt DESC");
            foreach (System.Data.DataRow r in rows.Rows)
                list.Add(MapOrder(r));
            return list;
        }

        /// <summary>
        /// The date part of CreatedAt is compared with the database server's current date, not the
        /// client's.
        /// </summary>
        public static List<Order> GetTodayOrders()
        {
            var list = new List<Order>();
            var rows = DatabaseHelper.ExecuteQuery(@"
SELECT o.*,t.TableNumber,r.Name AS RiderName FROM Orders o
LEFT JOIN DiningTables t ON o.TableId=t.TableId
LEFT JOIN Riders r ON o.RiderId=r.RiderId
WHERE CAST(o.CreatedAt AS DATE)=CAST(GETDATE() AS DATE)
ORDER BY o.CreatedAt DESC");
            foreach (System.Data.DataRow r in rows.Rows)
                list.Add(MapOrder(r));
            return list;
        }

        /// <summary>
        /// Both ends are inclusive and times are dropped from both arguments. A from date later
        /// than to returns an empty list.
        /// </summary>
        public static List<Order> GetOrdersByDateRange(DateTime from, DateTime to)
        {
            var list = new List<Order>();
            var rows = DatabaseHelper.ExecuteQuery(@"
SELECT o.*,t.TableNumber,r.Name AS RiderName FROM Orders o
LEFT JOIN DiningTables t ON o.TableId=t.TableId
LEFT JOIN Riders r ON o.RiderId=r.RiderId
WHERE CAST(o.CreatedAt AS DATE) BETWEEN @f AND @t
ORDER BY o.CreatedAt DESC",
                new[]
                {
                    new SqlParameter("@f", from.Date),
                    new SqlParameter("@t", to.Date)
                });
            foreach (System.Data.DataRow r in rows.Rows)
                list.Add(MapOrder(r));
            return list;
        }

        /// <summary>
        /// TotalPrice is not filled on the returned items. Key joins name and size with "|" and
        /// uses "-" for no size, for example "Chicken Burger|-".
        /// </summary>
        public static List<OrderItem> GetOrderItems(int orderId)
        {
            var list = new List<OrderItem>();
            var rows = DatabaseHelper.ExecuteQuery(
                "SELECT * FROM OrderItems WHERE OrderId=@id",
                new[] { new SqlParameter("@id", orderId) });
            // The direct casts expect int and decimal column types; other stored types throw
            // InvalidCastException.
            foreach (System.Data.DataRow r in rows.Rows)
                list.Add(new OrderItem
                {
                    ProductId   = (int)r["ProductId"],
                    ProductName = r["ProductName"]?.ToString() ?? "",
                    Size        = r["Size"] == DBNull.Value ? null : r["Size"].ToString(),
                    Quantity    = (int)r["Quantity"],
                    UnitPrice   = (decimal)r["UnitPrice"],
                    Key         = r["ProductName"] + "|" + (r["Size"] == DBNull.Value ? "-" : r["Size"].ToString())
                });
            return list;
        }

        private static Order MapOrder(System.Data.DataRow r)
        {
            // Returns the given default when the column is absent from the result or holds NULL,
            // so rows from queries without the joined columns still map.
            T ColumnOr<T>(string col, T def = default!) =>
                r.Table.Columns.Contains(col) && r[col] != DBNull.Value ? (T)Convert.ChangeType(r[col], typeof(T)) : def;

            return new Order
            {
                OrderId         = ColumnOr("OrderId", 0),
                OrderNumber     = ColumnOr("OrderNumber", ""),
                OrderType       = ColumnOr("OrderType", ""),
                TableId         = r.Table.Columns.Contains("TableId") && r["TableId"] != DBNull.Value
                                    ? Convert.ToInt32(r["TableId"]) : null,
                TableNumber     = ColumnOr("TableNumber", ""),
                CustomerName    = ColumnOr("CustomerName", ""),
                CustomerPhone   = ColumnOr("CustomerPhone", ""),
                DeliveryAddress = ColumnOr("DeliveryAddress", ""),
                SubTotal        = ColumnOr("SubTotal", 0m),
                DiscountType    = ColumnOr("DiscountType", ""),
                DiscountValue   = ColumnOr("DiscountValue", 0m),
                DiscountAmount  = ColumnOr("DiscountAmount", 0m),
                GSTPercent      = ColumnOr("GSTPercent", 0m),
                GSTAmount       = ColumnOr("GSTAmount", 0m),
                TotalAmount     = ColumnOr("TotalAmount", 0m),
                OrderStatus     = ColumnOr("OrderStatus", ""),
                Notes           = ColumnOr("Notes", ""),
                BillNumber      = ColumnOr("BillNumber", 0),
                RiderId         = r.Table.Columns.Contains("RiderId") && r["RiderId"] != DBNull.Value
                                    ? Convert.ToInt32(r["RiderId"]) : null,
                RiderName       = ColumnOr("RiderName", ""),
                CreatedAt       = r.Table.Columns.Contains("CreatedAt") && r["CreatedAt"] != DBNull.Value
                                    ? Convert.ToDateTime(r["CreatedAt"]) : DateTime.Now
            };
        }
    }
}
