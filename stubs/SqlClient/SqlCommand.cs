// Stand-in for SQL Server: runs a T-SQL command on the SQLite file behind its connection and hands
// values back with SQL Server's types (INT as int, BIT as bool, DECIMAL as decimal, DATE and
// DATETIME as DateTime, NVARCHAR as string, NULL as DBNull).
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

public sealed class SqlParameter
{
    public string ParameterName { get; }
    public object? Value { get; }

    public SqlParameter(string parameterName, object? value)
    {
        ParameterName = parameterName;
        Value = value;
    }
}

public sealed class SqlParameterCollection
{
    internal List<SqlParameter> Items { get; } = new();

    public SqlParameter AddWithValue(string parameterName, object? value)
    {
        var p = new SqlParameter(parameterName, value);
        Items.Add(p);
        return p;
    }

    public void AddRange(SqlParameter[] values) => Items.AddRange(values);
}

public sealed class SqlCommand : IDisposable
{
    private readonly string _text;
    private readonly SqlConnection _connection;
    private readonly SqlTransaction? _transaction;

    public SqlParameterCollection Parameters { get; } = new();

    public SqlCommand(string cmdText, SqlConnection connection) : this(cmdText, connection, null) { }

    public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction? transaction)
    {
        _text = cmdText;
        _connection = connection;
        _transaction = transaction;
    }

    public int ExecuteNonQuery() => Run(out _);

    public object? ExecuteScalar()
    {
        Run(out var result);
        return result == null || result.Rows.Count == 0 ? null : result.Rows[0][0];
    }

    public SqlDataReader ExecuteReader()
    {
        Run(out var result);
        return new SqlDataReader(result ?? new ResultSet());
    }

    public void Dispose() { }

    /// <summary>
    /// Runs the batch statement by statement. The first SELECT gives the result; the count is the
    /// number of rows the other statements changed.
    /// </summary>
    internal int Run(out ResultSet? result)
    {
        var inner = _connection.Inner ?? throw new InvalidOperationException("The connection is not open.");
        var tsql = new TSql();
        result = null;
        return Run(inner, tsql, tsql.Parse(tsql.Mask(_text)), ref result);
    }

    private int Run(SqliteConnection inner, TSql tsql, List<Statement> statements, ref ResultSet? result)
    {
        int changed = 0;
        foreach (var statement in statements)
        {
            switch (statement)
            {
                case IfStatement s:
                    using (var cond = Command(inner, $"SELECT CASE WHEN {tsql.Translate(s.Condition)} THEN 1 ELSE 0 END"))
                        if (Convert.ToInt64(cond.ExecuteScalar()) == 1)
                            changed += Math.Max(0, Run(inner, tsql, s.Body, ref result));
                    break;
                case PlainStatement s when Regex.IsMatch(s.Text, @"^CREATE\s+DATABASE\s", RegexOptions.IgnoreCase):
                    CreateDatabase(s.Text.Split(' ', StringSplitOptions.RemoveEmptyEntries)[2]);
                    break;
                case PlainStatement s when Regex.Match(s.Text, @"^BACKUP\s+DATABASE\s+(\w+)\s+TO\s+DISK\s*=\s*(\S+)", RegexOptions.IgnoreCase) is { Success: true } m:
                    Backup(m.Groups[1].Value, tsql.LiteralValue(m.Groups[2].Value) ?? Convert.ToString(ValueOf(m.Groups[2].Value))!);
                    break;
                case PlainStatement s:
                    using (var cmd = Command(inner, tsql.Translate(s.Text)))
                    {
                        // Only the first SELECT of a batch keeps its rows, and a later SELECT runs
                        // as a plain command. SQL Server, by contrast, returns every result set
                        // for NextResult to reach.
                        if (result == null && Regex.IsMatch(s.Text, @"^SELECT\b", RegexOptions.IgnoreCase))
                        {
                            using var reader = cmd.ExecuteReader();
                            result = ResultSet.Load(reader);
                        }
                        else changed += Math.Max(0, cmd.ExecuteNonQuery());
                    }
                    break;
            }
        }
        return result == null ? changed : -1;
    }

    private SqliteCommand Command(SqliteConnection inner, string sql)
    {
        var cmd = inner.CreateCommand();
        cmd.CommandText = sql;
        cmd.Transaction = _transaction?.Inner;
        foreach (var p in Parameters.Items)
            if (Regex.IsMatch(sql, Regex.Escape(p.ParameterName) + @"(?![\w@$])"))
                cmd.Parameters.AddWithValue(p.ParameterName, ToSqlite(p.Value));
        return cmd;
    }

    private object? ValueOf(string parameterName) =>
        Parameters.Items.FirstOrDefault(p => p.ParameterName.Equals(parameterName, StringComparison.OrdinalIgnoreCase))?.Value;

    /// <summary>A DateTime at midnight is stored as the bare date, as CAST(x AS DATE) gives it.</summary>
    private static object ToSqlite(object? value) => value switch
    {
        null or DBNull => DBNull.Value,
        bool b => b ? 1L : 0L,
        decimal d => (double)d,
        DateTime dt => dt.TimeOfDay == TimeSpan.Zero
            ? dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        _ => value
    };

    private static void CreateDatabase(string name)
    {
        Directory.CreateDirectory(SqlConnection.Folder);
        using var file = new SqliteConnection($"Data Source={SqlConnection.FileOf(name)};Mode=ReadWriteCreate;Pooling=False");
        file.Open();
        using var cmd = file.CreateCommand();
        cmd.CommandText = "PRAGMA user_version = 1";
        cmd.ExecuteNonQuery();
    }

    /// <summary>BACKUP DATABASE … TO DISK: a full copy of the database file at that path.</summary>
    private static void Backup(string database, string path)
    {
        // An existing file is replaced here, whereas SQL Server's BACKUP by default appends a new
        // backup set to the file.
        if (File.Exists(path)) File.Delete(path);
        using var source = new SqliteConnection($"Data Source={SqlConnection.FileOf(database)};Mode=ReadOnly;Pooling=False");
        source.Open();
        using var cmd = source.CreateCommand();
        cmd.CommandText = "VACUUM INTO $path";
        cmd.Parameters.AddWithValue("$path", path);
        cmd.ExecuteNonQuery();
    }
}

/// <summary>A result read whole, each column with one .NET type.</summary>
internal sealed class ResultSet
{
    public List<(string Name, Type Type)> Columns { get; } = new();
    public List<object[]> Rows { get; } = new();

    private static readonly Regex DateText = new(@"^\d{4}-\d{2}-\d{2}( \d{2}:\d{2}(:\d{2}(\.\d+)?)?)?$");

    public static ResultSet Load(SqliteDataReader reader)
    {
        var set = new ResultSet();
        var raw = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            raw.Add(row);
        }
        for (int i = 0; i < reader.FieldCount; i++)
        {
            // A declared type is the column's own; an expression's is read from its values.
            Type? declared = null;
            try { declared = TypeOfDeclared(reader.GetDataTypeName(i)); } catch { /* an expression with no current row has no type */ }
            set.Columns.Add((reader.GetName(i), declared ?? TypeOfValues(raw.Select(r => r[i]))));
        }
        foreach (var row in raw)
            set.Rows.Add(row.Select((v, i) => Convert(v, set.Columns[i].Type)).ToArray());
        return set;
    }

    /// <summary>
    /// The .NET type of a column declared in CREATE TABLE; null for an expression, whose SQLite
    /// type (INTEGER, REAL, TEXT, BLOB) is read from its values instead.
    /// </summary>
    private static Type? TypeOfDeclared(string name) => name.ToUpperInvariant() switch
    {
        "BIT" => typeof(bool),
        "DATE" or "DATETIME" => typeof(DateTime),
        var n when n.StartsWith("DECIMAL") => typeof(decimal),
        var n when n.Contains("CHAR") => typeof(string),
        "INT" => typeof(int),
        _ => null
    };

    /// <summary>An expression's type from its values: whole numbers are int, others decimal.</summary>
    private static Type TypeOfValues(IEnumerable<object> values)
    {
        var present = values.Where(v => v is not DBNull).ToList();
        if (present.Any(v => v is double)) return typeof(decimal);
        if (present.Any(v => v is long)) return present.All(v => v is long l && l is >= int.MinValue and <= int.MaxValue) ? typeof(int) : typeof(long);
        // An expression whose every value is text in date form comes back as DateTime here, where
        // SQL Server would return the string it computed.
        if (present.Count > 0 && present.All(v => v is string s && DateText.IsMatch(s))) return typeof(DateTime);
        // An expression column with no rows, or only NULLs, is typed string here, where SQL Server
        // reports the expression's own type.
        return present.Count > 0 ? present[0].GetType() : typeof(string);
    }

    private static object Convert(object value, Type type)
    {
        if (value is DBNull || value.GetType() == type) return value;
        if (type == typeof(bool)) return System.Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
        if (type == typeof(DateTime)) return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
        // Decimal values come back through a double, so a value beyond a double's precision is
        // rounded, where SQL Server returns DECIMAL exactly.
        if (type == typeof(decimal) && value is double d) return (decimal)d;
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }
}

public sealed class SqlDataReader : IDisposable
{
    private readonly ResultSet _result;
    private int _row = -1;

    internal SqlDataReader(ResultSet result) => _result = result;

    public bool Read() => ++_row < _result.Rows.Count;

    public object this[string name] =>
        _result.Rows[_row][_result.Columns.FindIndex(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))];

    public void Close() { }

    public void Dispose() { }
}

public sealed class SqlDataAdapter
{
    private readonly SqlCommand _command;

    public SqlDataAdapter(SqlCommand selectCommand) => _command = selectCommand;

    public int Fill(DataTable table)
    {
        _command.Run(out var result);
        if (result == null) return 0;
        foreach (var (name, type) in result.Columns)
        {
            // Like SQL Server's adapter, a repeated column name gets a number.
            var unique = name;
            // A table that already has a column of this name gets a new numbered column here,
            // whereas the framework's adapter fills the existing column.
            for (int n = 1; table.Columns.Contains(unique); n++) unique = name + n;
            table.Columns.Add(unique, type);
        }
        foreach (var row in result.Rows) table.Rows.Add(row);
        return result.Rows.Count;
    }
}
