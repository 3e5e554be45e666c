// Stand-in for SQL Server (not the real Microsoft.Data.SqlClient): each database is a SQLite file
// in one folder, set by the SQLCLIENT_STUB_DIR environment variable. Used by the tests only.
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

public sealed class SqlConnection : IDisposable
{
    private const string FolderVariable = "SQLCLIENT_STUB_DIR";

    private readonly string _database;

    internal SqliteConnection? Inner { get; private set; }

    /// <summary>Only Database= is read; Server, Trusted_Connection and the rest are ignored.</summary>
    public SqlConnection(string connectionString)
    {
        _database = connectionString.Split(';')
            .Select(part => part.Split('=', 2))
            .Where(kv => kv.Length == 2 && kv[0].Trim().Equals("Database", StringComparison.OrdinalIgnoreCase))
            .Select(kv => kv[1].Trim())
            .LastOrDefault() ?? "master";
    }

    /// <summary>The folder is read when a connection opens, so a test can point it elsewhere.</summary>
    internal static string Folder =>
        Environment.GetEnvironmentVariable(FolderVariable) is { Length: > 0 } dir
            ? dir
            : Path.Combine(Path.GetTempPath(), "SqlClientStub");

    internal static string FileOf(string database) => Path.Combine(Folder, database + ".db");

    private bool IsMaster => _database.Equals("master", StringComparison.OrdinalIgnoreCase);

    public void Open()
    {
        if (IsMaster)
        {
            // master lists the database files of the folder in sys.databases.
            Inner = new SqliteConnection("Data Source=:memory:");
            Inner.Open();
            using var cmd = Inner.CreateCommand();
            cmd.CommandText = "CREATE TABLE sys_databases (name TEXT COLLATE NOCASE); INSERT INTO sys_databases VALUES ('master');";
            cmd.ExecuteNonQuery();
            if (!Directory.Exists(Folder)) return;
            foreach (var file in Directory.GetFiles(Folder, "*.db"))
            {
                cmd.CommandText = "INSERT INTO sys_databases VALUES ($n)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("$n", Path.GetFileNameWithoutExtension(file));
                cmd.ExecuteNonQuery();
            }
            return;
        }
        // Like SQL Server, a database that was never created cannot be opened.
        Inner = new SqliteConnection($"Data Source={FileOf(_database)};Mode=ReadWrite;Pooling=False");
        Inner.Open();
    }

    public SqlTransaction BeginTransaction() =>
        new((Inner ?? throw new InvalidOperationException("The connection is not open.")).BeginTransaction());

    public void Dispose()
    {
        Inner?.Dispose();
        Inner = null;
    }
}

public sealed class SqlTransaction : IDisposable
{
    internal SqliteTransaction Inner { get; }

    internal SqlTransaction(SqliteTransaction inner) => Inner = inner;

    public void Commit() => Inner.Commit();

    public void Rollback() => Inner.Rollback();

    public void Dispose() => Inner.Dispose();
}
