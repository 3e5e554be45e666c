/*
 * Wraps SQL Server access in static methods that each open a fresh SqlConnection from the shared
 * _connStr, run one command and dispose the connection before returning. SetConnectionString
 * replaces _connStr for all later calls, so it must run before the query helpers if the default
 * local instance is not wanted. EnsureDatabase and BackupDatabase use the fixed database name
 * rather than the one in _connStr. The backup goes through SQL Server to a shared folder and is
 * then copied out, and GetLastBackupTime finds the newest such file by its name.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Data.Common;
using System.IO;

namespace JaldaRo.Helpers
{
    public static class DatabaseHelper
    {
        /// <summary>
        /// Default used until SetConnectionString runs: the local SQLEXPRESS instance with Windows
        /// authentication, accepting the server certificate as presented.
        /// </summary>
        private static string _connStr =
            "Server=localhost\\SQLEXPRESS;" +
            "Database=BrariNorDB;" +
            "Trusted_Connection=True;" +
            "TrustServerCertificate=True;";

        /// <summary>
        /// Rebuilds _connStr from its parts, and user and pass are used only when windowsAuth is
        /// false. The change affects every connection opened afterwards, not ones already open.
        /// </summary>
        public static void SetConnectionString(string server, string db, bool windowsAuth,
                                               string user = "", string pass = "")
        {
            if (windowsAuth)
                _connStr = $"Server={server};Database={db};Trusted_Connection=True;TrustServerCertificate=True;";
            else
                _connStr = $"Server={server};Database={db};User Id={user};Password={pass};TrustServerCertificate=True;";
        }

        public static SqlConnection GetConnection() => new SqlConnection(_connStr);

        /// <summary>
        /// Always targets master on the local SQLEXPRESS instance with Windows authentication,
        /// whatever _connStr holds. The IF NOT EXISTS guard lets repeated calls pass without error,
        /// and the 10-second connect timeout bounds the wait when the instance is not running.
        /// </summary>
        public static void EnsureDatabase()
        {
            // Connect to master and create DB if it doesn't exist
            var masterStr =
                "Server=localhost\\SQLEXPRESS;" +
                "Database=master;" +
                "Trusted_Connection=True;" +
                "TrustServerCertificate=True;" +
                "Connect Timeout=10;";
            using var conn = new SqlConnection(masterStr);
            using var cmd  = new SqlCommand(
                "IF NOT EXISTS (SELECT name FROM sys.databases WHERE name = 'BrariNorDB') " +
                "CREATE DATABASE BrariNorDB", conn);
            conn.Open();
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Buffers the whole result set in a DataTable, so the connection is closed on return. prms
        /// is null only when a caller passes null explicitly, and omitting it gives an empty array.
        /// Parameters join this command's collection, so each call needs its own SqlParameter
        /// instances, which every caller in these files builds fresh.
        /// </summary>
        public static DataTable ExecuteQuery(string query, params SqlParameter[]? prms)
        {
            var dt = new DataTable();
            using var conn = GetConnection();
            using var cmd  = new SqlCommand(query, conn);
            if (prms != null) cmd.Parameters.AddRange(prms);
            conn.Open();
            new SqlDataAdapter(cmd).Fill(dt);
            return dt;
        }

        public static int ExecuteNonQuery(string query, params SqlParameter[]? prms)
        {
            using var conn = GetConnection();
            using var cmd  = new SqlCommand(query, conn);
            if (prms != null) cmd.Parameters.AddRange(prms);
            conn.Open();
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the first column of the first row: null when there are no rows, and DBNull.Value
        /// when that cell is NULL. Callers convert the result with Convert.ToInt32.
        /// </summary>
        public static object? ExecuteScalar(string query, params SqlParameter[]? prms)
        {
            using var conn = GetConnection();
            using var cmd  = new SqlCommand(query, conn);
            if (prms != null) cmd.Parameters.AddRange(prms);
            conn.Open();
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Writes a timestamped file named BrariNorDB_Backup_&lt;yyyyMMdd_HHmmss&gt;.bak and
        /// returns its full path in backupFolder, overwriting any file of that name. Any failure is
        /// rethrown as a plain Exception that carries only the message, prefixed "Backup failed: ".
        /// </summary>
        public static string BackupDatabase(string backupFolder)
        {
            try
            {
                if (!Directory.Exists(backupFolder))
                    Directory.CreateDirectory(backupFolder);
                var fileName = $"BrariNorDB_Backup_{DateTime.Now:yyyyMMdd_HHmmss}.bak";
                
                // SQL Express needs to save to its own accessible folder first
                var sqlTempFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "NorveVikPOS", "Temp");
                
                if (!Directory.Exists(sqlTempFolder))
                    Directory.CreateDirectory(sqlTempFolder);
                
                // Both folders use the same file name, so the copy keeps the timestamp in its
                // name, which GetLastBackupTime sorts on.
                var sqlTempPath = Path.Combine(sqlTempFolder, fileName);
                var finalPath = Path.Combine(backupFolder, fileName);
                
                // Backup to SQL-accessible folder first
                ExecuteNonQuery("BACKUP DATABASE BrariNorDB TO DISK=@path WITH FORMAT, INIT, NAME='NorveVik POS Backup'",
                    new[] { new SqlParameter("@path", sqlTempPath) });
                
                // Copy to user's backup folder
                File.Copy(sqlTempPath, finalPath, true);
                
                // Clean up temp file
                File.Delete(sqlTempPath);
                
                return finalPath;
            }
            catch (Exception ex)
            {
                throw new Exception($"Backup failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns null when the folder is missing or holds no matching files. The yyyyMMdd_HHmmss
        /// stamp sorts lexically in time order, so after Array.Sort the last name is the newest
        /// backup. The file's last write time is returned, not the stamp parsed from its name.
        /// </summary>
        public static DateTime? GetLastBackupTime(string backupFolder)
        {
            if (!Directory.Exists(backupFolder)) return null;
            var files = Directory.GetFiles(backupFolder, "BrariNorDB_Backup_*.bak");
            if (files.Length == 0) return null;
            Array.Sort(files);
            return File.GetLastWriteTime(files[files.Length - 1]);
        }
    }
}
