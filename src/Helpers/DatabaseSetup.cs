/*
 * Creates the application's SQL Server schema and default rows on demand, without ever dropping or
 * rewriting data already there. EnsureTables runs a fixed list of steps, each sending one guarded
 * T-SQL batch through DatabaseHelper.ExecuteNonQuery. Each CREATE is wrapped in an existence check
 * and each ALTER in a column check, so calling it again on a database that is already set up
 * changes nothing. Step order matters: column additions follow the tables they alter, RecipeItems
 * follows the Recipes table its foreign key names, and seeding comes last because it writes into
 * Users and Settings.
 */
using Microsoft.Data.SqlClient;

namespace JaldaRo.Helpers;

public static class DatabaseSetup
{
    /// <summary>
    /// Any exception in a step is swallowed with no logging, so a table that failed to create only
    /// shows up later when other code queries it, and every step that depends on it also fails
    /// quietly.
    /// </summary>
    public static void EnsureTables()
    {
        // Each step is independent – a failure in one will not skip the rest
        try { CreateUsersTable(); }              catch { }
        try { CreateCategoriesTable(); }         catch { }
        try { CreateProductsTable(); }           catch { }
        try { CreateSettingsTable(); }           catch { }
        try { CreateDiningTablesTable(); }       catch { }
        try { CreateBillCounterTable(); }        catch { }
        try { CreateOrdersTable(); }             catch { }
        try { CreateOrderItemsTable(); }         catch { }
        // Runs after CreateOrdersTable. On a new database those columns already exist and the
        // batch does nothing; on an older Orders table it adds whichever ones are missing.
        try { AddOrderCancelColumns(); }         catch { }
        try { CreateRidersTable(); }             catch { }
        try { CreateStaffTable(); }              catch { }
        try { CreateSalaryPaymentsTable(); }     catch { }
        try { CreateExpensesTable(); }           catch { }
        try { CreatePermissionsTable(); }        catch { }
        try { CreateUserPermissionsTable(); }    catch { }
        try { CreateCustomersTable(); }          catch { }
        try { CreateInventoryTable(); }          catch { }
        try { CreateStockMovementsTable(); }     catch { }
        // Must follow CreateInventoryTable; the batch's own table check makes it a no-op when
        // Inventory could not be created.
        try { AddInventoryCostColumn(); }        catch { }
        try { CreateDailyClosingsTable(); }      catch { }
        try { CreateProductAddonsTable(); }      catch { }
        try { CreateKitchenStockTable(); }       catch { }
        try { CreateRecipesTable(); }            catch { }
        try { CreateRecipeItemsTable(); }        catch { }
        try { CreateStockTransfersTable(); }     catch { }
        try { CreateWastageLogsTable(); }        catch { }
        // Seeding comes last because both seeds insert into tables created above; if Users or
        // Settings is missing, the insert throws and is ignored.
        try { SeedDefaultUser(); }               catch { }
        try { SeedDefaultSettings(); }           catch { }
    }

    private static void CreateCustomersTable()
    {
        // The existence check matches on TABLE_NAME alone, so a same-named table in any schema
        // visible to the connection counts as present and stops creation. The same holds for every
        // Create method below.
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Customers')
BEGIN
    CREATE TABLE Customers (
        CustomerId   INT IDENTITY(1,1) PRIMARY KEY,
        Name         NVARCHAR(100) NOT NULL,
        Phone        NVARCHAR(20)  NOT NULL,
        Address      NVARCHAR(250) NULL,
        TotalOrders  INT           NOT NULL DEFAULT 0,
        TotalSpent   DECIMAL(12,2) NOT NULL DEFAULT 0,
        CreatedAt    DATETIME      NOT NULL DEFAULT GETDATE(),
        CONSTRAINT UQ_Customers_Phone UNIQUE (Phone)
    )
END");
    }

    private static void CreateInventoryTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Inventory')
BEGIN
    CREATE TABLE Inventory (
        InventoryId  INT IDENTITY(1,1) PRIMARY KEY,
        ItemName     NVARCHAR(150) NOT NULL,
        Unit         NVARCHAR(30)  NOT NULL DEFAULT 'pcs',
        Quantity     DECIMAL(10,2) NOT NULL DEFAULT 0,
        MinQuantity  DECIMAL(10,2) NOT NULL DEFAULT 0,
        CostPerUnit  DECIMAL(10,2) NOT NULL DEFAULT 0,
        LastUpdated  DATETIME      NOT NULL DEFAULT GETDATE()
    )
END");
    }

    private static void AddInventoryCostColumn()
    {
        // Because the new column is NOT NULL with a default, SQL Server fills existing rows with
        // 0, so the ALTER succeeds even when the table already holds data.
        DatabaseHelper.ExecuteNonQuery(@"
IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Inventory')
AND NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Inventory' AND COLUMN_NAME='CostPerUnit')
BEGIN
    ALTER TABLE Inventory ADD CostPerUnit DECIMAL(10,2) NOT NULL DEFAULT 0
END");
    }

    private static void CreateStockMovementsTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='StockMovements')
BEGIN
    CREATE TABLE StockMovements (
        MovementId   INT IDENTITY(1,1) PRIMARY KEY,
        InventoryId  INT           NOT NULL,
        ItemName     NVARCHAR(150) NOT NULL,
        MoveType     NVARCHAR(10)  NOT NULL,
        Qty          DECIMAL(10,2) NOT NULL,
        Note         NVARCHAR(250) NULL,
        ByUser       NVARCHAR(100) NULL,
        MovedAt      DATETIME      NOT NULL DEFAULT GETDATE()
    )
END");
    }

    private static void AddOrderCancelColumns()
    {
        // COL_LENGTH returns NULL when the column is missing, and also when the table itself is
        // missing. Each column is checked separately, so a table that has only some of the three
        // gets just the missing ones.
        DatabaseHelper.ExecuteNonQuery(@"
IF COL_LENGTH('Orders','CancelReason') IS NULL
    ALTER TABLE Orders ADD CancelReason NVARCHAR(200) NULL;
IF COL_LENGTH('Orders','CancelledBy') IS NULL
    ALTER TABLE Orders ADD CancelledBy NVARCHAR(100) NULL;
IF COL_LENGTH('Orders','CancelledAt') IS NULL
    ALTER TABLE Orders ADD CancelledAt DATETIME NULL;");
    }

    private static void CreateProductAddonsTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='ProductAddons')
BEGIN
    CREATE TABLE ProductAddons (
        AddonId      INT IDENTITY(1,1) PRIMARY KEY,
        AddonName    NVARCHAR(100)  NOT NULL,
        Price        DECIMAL(10,2)  NOT NULL DEFAULT 0,
        IsActive     BIT            NOT NULL DEFAULT 1
    )
END");
    }

    private static void CreateDailyClosingsTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='DailyClosings')
BEGIN
    CREATE TABLE DailyClosings (
        ClosingId       INT IDENTITY(1,1) PRIMARY KEY,
        ClosingDate     DATE          NOT NULL,
        TotalOrders     INT           NOT NULL DEFAULT 0,
        TotalSales      DECIMAL(12,2) NOT NULL DEFAULT 0,
        DineInSales     DECIMAL(12,2) NOT NULL DEFAULT 0,
        DineInCount     INT           NOT NULL DEFAULT 0,
        TakeawaySales   DECIMAL(12,2) NOT NULL DEFAULT 0,
        TakeawayCount   INT           NOT NULL DEFAULT 0,
        DeliverySales   DECIMAL(12,2) NOT NULL DEFAULT 0,
        DeliveryCount   INT           NOT NULL DEFAULT 0,
        GSTCollected    DECIMAL(12,2) NOT NULL DEFAULT 0,
        TotalDiscount   DECIMAL(12,2) NOT NULL DEFAULT 0,
        NetRevenue      DECIMAL(12,2) NOT NULL DEFAULT 0,
        CashInHand      NVARCHAR(50)  NULL,
        Notes           NVARCHAR(500) NULL,
        ClosedBy        NVARCHAR(100) NULL,
        ClosedAt        DATETIME      NOT NULL DEFAULT GETDATE()
    )
END");
    }

    private static void CreateKitchenStockTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='KitchenStock')
BEGIN
    CREATE TABLE KitchenStock (
        KitchenStockId    INT IDENTITY(1,1) PRIMARY KEY,
        ItemName          NVARCHAR(150) NOT NULL,
        QuantityGrams     DECIMAL(12,2) NOT NULL DEFAULT 0,
        MinQuantityGrams  DECIMAL(12,2) NOT NULL DEFAULT 0,
        CostPerKg         DECIMAL(10,2) NOT NULL DEFAULT 0,
        LastUpdated       DATETIME      NOT NULL DEFAULT GETDATE()
    )
END");
    }

    private static void CreateRecipesTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Recipes')
BEGIN
    CREATE TABLE Recipes (
        RecipeId     INT IDENTITY(1,1) PRIMARY KEY,
        ProductId    INT           NOT NULL,
        ProductName  NVARCHAR(200) NOT NULL,
        Size         NVARCHAR(50)  NULL,
        Notes        NVARCHAR(500) NULL,
        CreatedAt    DATETIME      NOT NULL DEFAULT GETDATE()
    )
END");
    }

    private static void CreateRecipeItemsTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='RecipeItems')
BEGIN
    CREATE TABLE RecipeItems (
        RecipeItemId    INT IDENTITY(1,1) PRIMARY KEY,
        RecipeId        INT            NOT NULL,
        KitchenStockId  INT            NOT NULL,
        ItemName        NVARCHAR(150)  NOT NULL,
        QuantityGrams   DECIMAL(10,2)  NOT NULL,
        CONSTRAINT FK_RecipeItems_Recipe
            FOREIGN KEY (RecipeId) REFERENCES Recipes(RecipeId)
    )
END");
    }

    private static void CreateStockTransfersTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='StockTransfers')
BEGIN
    CREATE TABLE StockTransfers (
        TransferId      INT IDENTITY(1,1) PRIMARY KEY,
        InventoryId     INT            NOT NULL,
        KitchenStockId  INT            NOT NULL,
        ItemName        NVARCHAR(150)  NOT NULL,
        QuantityGrams   DECIMAL(12,2)  NOT NULL,
        TransferredBy   NVARCHAR(100)  NULL,
        TransferredAt   DATETIME       NOT NULL DEFAULT GETDATE(),
        Notes           NVARCHAR(250)  NULL
    )
END");
    }

    private static void CreateWastageLogsTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='WastageLogs')
BEGIN
    CREATE TABLE WastageLogs (
        WastageId       INT IDENTITY(1,1) PRIMARY KEY,
        KitchenStockId  INT            NOT NULL,
        ItemName        NVARCHAR(150)  NOT NULL,
        QuantityGrams   DECIMAL(12,2)  NOT NULL,
        Reason          NVARCHAR(100)  NOT NULL DEFAULT 'Wastage',
        Notes           NVARCHAR(250)  NULL,
        LoggedBy        NVARCHAR(100)  NULL,
        LoggedAt        DATETIME       NOT NULL DEFAULT GETDATE()
    )
END");
    }

    private static void CreateUsersTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Users')
BEGIN
    CREATE TABLE Users (
        UserId       INT IDENTITY(1,1) PRIMARY KEY,
        Username     NVARCHAR(100) NOT NULL UNIQUE,
        PasswordHash NVARCHAR(256) NOT NULL,
        Role         NVARCHAR(50)  NOT NULL DEFAULT 'Cashier',
        IsActive     BIT           NOT NULL DEFAULT 1
    )
END");
    }

    private static void CreateCategoriesTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Categories')
BEGIN
    CREATE TABLE Categories (
        CategoryId       INT IDENTITY(1,1) PRIMARY KEY,
        CategoryName     NVARCHAR(100) NOT NULL,
        ParentCategoryId INT           NULL,
        IsActive         BIT           NOT NULL DEFAULT 1
    )
END");
    }

    private static void CreateProductsTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Products')
BEGIN
    CREATE TABLE Products (
        ProductId    INT IDENTITY(1,1) PRIMARY KEY,
        CategoryId   INT            NOT NULL DEFAULT 1,
        ProductName  NVARCHAR(200)  NOT NULL,
        Size         NVARCHAR(50)   NULL,
        Price        DECIMAL(10,2)  NOT NULL DEFAULT 0,
        Stock        INT            NOT NULL DEFAULT 0,
        StockAlert   INT            NOT NULL DEFAULT 5,
        Description  NVARCHAR(500)  NULL,
        IsActive     BIT            NOT NULL DEFAULT 1
    )
END");
    }

    private static void CreateSettingsTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Settings')
BEGIN
    CREATE TABLE Settings (
        SettingKey   NVARCHAR(100) PRIMARY KEY,
        SettingValue NVARCHAR(500) NULL
    )
END");
    }

    private static void CreateDiningTablesTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='DiningTables')
BEGIN
    CREATE TABLE DiningTables (
        TableId      INT IDENTITY(1,1) PRIMARY KEY,
        TableNumber  NVARCHAR(50)  NOT NULL,
        IsOccupied   BIT           NOT NULL DEFAULT 0
    )
END");
    }

    private static void CreateBillCounterTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='BillCounter')
BEGIN
    CREATE TABLE BillCounter (
        CounterId  INT IDENTITY(1,1) PRIMARY KEY,
        BillDate   DATE NOT NULL UNIQUE,
        LastBill   INT  NOT NULL DEFAULT 0
    )
END");
    }

    private static void CreateOrdersTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Orders')
BEGIN
    CREATE TABLE Orders (
        OrderId         INT IDENTITY(1,1) PRIMARY KEY,
        OrderNumber     NVARCHAR(50)   NOT NULL,
        OrderType       NVARCHAR(50)   NOT NULL DEFAULT 'Takeaway',
        TableId         INT            NULL,
        CustomerName    NVARCHAR(100)  NULL,
        CustomerPhone   NVARCHAR(30)   NULL,
        DeliveryAddress NVARCHAR(300)  NULL,
        SubTotal        DECIMAL(12,2)  NOT NULL DEFAULT 0,
        DiscountType    NVARCHAR(50)   NULL,
        DiscountValue   DECIMAL(10,2)  NOT NULL DEFAULT 0,
        DiscountAmount  DECIMAL(10,2)  NOT NULL DEFAULT 0,
        GSTPercent      DECIMAL(5,2)   NOT NULL DEFAULT 0,
        GSTAmount       DECIMAL(10,2)  NOT NULL DEFAULT 0,
        TotalAmount     DECIMAL(12,2)  NOT NULL DEFAULT 0,
        OrderStatus     NVARCHAR(50)   NOT NULL DEFAULT 'Running',
        UserId          INT            NOT NULL DEFAULT 1,
        Notes           NVARCHAR(500)  NULL,
        RiderId         INT            NULL,
        BillNumber      INT            NOT NULL DEFAULT 0,
        CancelReason    NVARCHAR(200)  NULL,
        CancelledBy     NVARCHAR(100)  NULL,
        CancelledAt     DATETIME       NULL,
        CreatedAt       DATETIME       NOT NULL DEFAULT GETDATE()
    )
END");
    }

    private static void CreateOrderItemsTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='OrderItems')
BEGIN
    CREATE TABLE OrderItems (
        OrderItemId  INT IDENTITY(1,1) PRIMARY KEY,
        OrderId      INT            NOT NULL,
        ProductId    INT            NOT NULL DEFAULT 0,
        ProductName  NVARCHAR(200)  NOT NULL,
        Size         NVARCHAR(50)   NULL,
        Quantity     INT            NOT NULL DEFAULT 1,
        UnitPrice    DECIMAL(10,2)  NOT NULL DEFAULT 0,
        TotalPrice   DECIMAL(10,2)  NOT NULL DEFAULT 0
    )
END");
    }

    private static void CreateRidersTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Riders')
BEGIN
    CREATE TABLE Riders (
        RiderId   INT IDENTITY(1,1) PRIMARY KEY,
        Name      NVARCHAR(100) NOT NULL,
        CellNo    NVARCHAR(30)  NULL,
        IsActive  BIT           NOT NULL DEFAULT 1
    )
END");
    }

    private static void CreateStaffTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Staff')
BEGIN
    CREATE TABLE Staff (
        StaffId      INT IDENTITY(1,1) PRIMARY KEY,
        Name         NVARCHAR(100)  NOT NULL,
        Designation  NVARCHAR(100)  NULL,
        BasicSalary  DECIMAL(10,2)  NOT NULL DEFAULT 0,
        IsActive     BIT            NOT NULL DEFAULT 1
    )
END");
    }

    private static void CreateSalaryPaymentsTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='SalaryPayments')
BEGIN
    CREATE TABLE SalaryPayments (
        PaymentId    INT IDENTITY(1,1) PRIMARY KEY,
        StaffId      INT            NOT NULL,
        Month        NVARCHAR(20)   NOT NULL,
        Year         INT            NOT NULL,
        BasicSalary  DECIMAL(10,2)  NOT NULL DEFAULT 0,
        WorkingDays  INT            NOT NULL DEFAULT 0,
        Advance      DECIMAL(10,2)  NOT NULL DEFAULT 0,
        FoodBill     DECIMAL(10,2)  NOT NULL DEFAULT 0,
        NetSalary    DECIMAL(10,2)  NOT NULL DEFAULT 0,
        Notes        NVARCHAR(300)  NULL,
        PaidOn       DATETIME       NOT NULL DEFAULT GETDATE()
    )
END");
    }

    private static void CreateExpensesTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Expenses')
BEGIN
    CREATE TABLE Expenses (
        ExpenseId    INT IDENTITY(1,1) PRIMARY KEY,
        ExpenseName  NVARCHAR(200)  NOT NULL,
        Category     NVARCHAR(100)  NULL,
        Amount       DECIMAL(10,2)  NOT NULL DEFAULT 0,
        ExpenseDate  DATE           NOT NULL DEFAULT CAST(GETDATE() AS DATE),
        Notes        NVARCHAR(300)  NULL,
        AddedBy      NVARCHAR(100)  NULL
    )
END");
    }

    private static void CreatePermissionsTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Permissions')
BEGIN
    CREATE TABLE Permissions (
        PermissionKey  NVARCHAR(100) PRIMARY KEY,
        PermissionName NVARCHAR(200) NOT NULL,
        Description    NVARCHAR(300) NULL
    )
END");
    }

    private static void CreateUserPermissionsTable()
    {
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='UserPermissions')
BEGIN
    CREATE TABLE UserPermissions (
        UserId        INT           NOT NULL,
        PermissionKey NVARCHAR(100) NOT NULL,
        IsAllowed     BIT           NOT NULL DEFAULT 0,
        PRIMARY KEY (UserId, PermissionKey)
    )
END");
    }

    /// <summary>
    /// Inserts only when no user named 'admin' exists. Renaming or deleting that account causes it
    /// to be recreated on the next start, while an existing admin's password is never overwritten.
    /// The default password admin123 is stored under a fresh salt each time it is seeded.
    /// </summary>
    private static void SeedDefaultUser()
    {
        // HashPassword runs on every call, before the batch is sent, even when the admin row
        // already exists and the hash is thrown away.
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM Users WHERE Username='admin')
    INSERT INTO Users (Username, PasswordHash, Role, IsActive)
    VALUES ('admin', @h, 'Admin', 1)",
            new SqlParameter("@h", JaldaRo.Services.AuthService.HashPassword("admin123")));
    }

    private static void SeedDefaultSettings()
    {
        // Each key is checked and inserted on its own, so values already in the table are never
        // overwritten. A key added to this list later is filled in on existing databases without
        // affecting the others.
        DatabaseHelper.ExecuteNonQuery(@"
IF NOT EXISTS (SELECT 1 FROM Settings WHERE SettingKey='RestaurantName')
    INSERT INTO Settings (SettingKey, SettingValue) VALUES ('RestaurantName', 'My Restaurant');
IF NOT EXISTS (SELECT 1 FROM Settings WHERE SettingKey='Address')
    INSERT INTO Settings (SettingKey, SettingValue) VALUES ('Address', '');
IF NOT EXISTS (SELECT 1 FROM Settings WHERE SettingKey='Phone')
    INSERT INTO Settings (SettingKey, SettingValue) VALUES ('Phone', '');
IF NOT EXISTS (SELECT 1 FROM Settings WHERE SettingKey='GSTPercent')
    INSERT INTO Settings (SettingKey, SettingValue) VALUES ('GSTPercent', '0');
IF NOT EXISTS (SELECT 1 FROM Settings WHERE SettingKey='ThermalPrinterName')
    INSERT INTO Settings (SettingKey, SettingValue) VALUES ('ThermalPrinterName', '');
IF NOT EXISTS (SELECT 1 FROM Settings WHERE SettingKey='BackupPath')
    INSERT INTO Settings (SettingKey, SettingValue) VALUES ('BackupPath', '');");
    }
}
