// Stand-in for SQL Server: splits a T-SQL batch into statements and rewrites the T-SQL that
// JaldaRo uses into SQLite's dialect. It knows that much T-SQL and no more.
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Data.SqlClient;

internal abstract record Statement;

/// <summary>One statement, still in T-SQL with its string literals masked.</summary>
internal sealed record PlainStatement(string Text) : Statement;

/// <summary>IF [NOT] EXISTS (...) / IF COL_LENGTH(...) IS NULL, then one statement or a BEGIN…END block.</summary>
internal sealed record IfStatement(string Condition, List<Statement> Body) : Statement;

internal sealed class TSql
{
    private const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
    private const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

    private static readonly HashSet<string> StatementWords = new(StringComparer.OrdinalIgnoreCase)
        { "BEGIN", "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "BACKUP", "IF" };

    private readonly List<string> _literals = new();

    // ── Masking: string literals are set aside so that nothing below looks inside them ──
    public string Mask(string sql)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < sql.Length; i++)
        {
            if (sql[i] == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                while (i < sql.Length && sql[i] != '\n') i++;
                sb.Append('\n');
                continue;
            }
            if (sql[i] != '\'') { sb.Append(sql[i]); continue; }
            int start = i++;
            while (i < sql.Length && !(sql[i] == '\'' && (i + 1 >= sql.Length || sql[i + 1] != '\'')))
                i += sql[i] == '\'' ? 2 : 1;
            _literals.Add(sql.Substring(start, Math.Min(i, sql.Length - 1) - start + 1));
            sb.Append('\u0001').Append(_literals.Count - 1).Append('\u0002');
        }
        return sb.ToString();
    }

    public string Unmask(string text) =>
        Regex.Replace(text, "\u0001(\\d+)\u0002", m => _literals[int.Parse(m.Groups[1].Value)]);

    /// <summary>The value of a masked literal, quotes removed.</summary>
    public string? LiteralValue(string token)
    {
        var m = Regex.Match(token.Trim(), "^\u0001(\\d+)\u0002$");
        if (!m.Success) return null;
        var lit = _literals[int.Parse(m.Groups[1].Value)];
        return lit[1..^1].Replace("''", "'");
    }

    // ── Parsing ──────────────────────────────────────────────
    public List<Statement> Parse(string masked)
    {
        int pos = 0;
        return ParseBlock(masked, ref pos, inBlock: false);
    }

    private static List<Statement> ParseBlock(string s, ref int pos, bool inBlock)
    {
        var list = new List<Statement>();
        while (true)
        {
            while (pos < s.Length && (char.IsWhiteSpace(s[pos]) || s[pos] == ';')) pos++;
            if (pos >= s.Length) break;
            if (inBlock && WordAt(s, pos).Equals("END", StringComparison.OrdinalIgnoreCase)) { pos += 3; break; }
            list.Add(ParseStatement(s, ref pos));
        }
        return list;
    }

    private static Statement ParseStatement(string s, ref int pos)
    {
        if (WordAt(s, pos).Equals("IF", StringComparison.OrdinalIgnoreCase))
        {
            int start = pos + 2;
            pos = Scan(s, start, (word, depth, caseDepth) => depth == 0 && StatementWords.Contains(word), stopAtSemicolon: false);
            string condition = s[start..pos];
            if (WordAt(s, pos).Equals("BEGIN", StringComparison.OrdinalIgnoreCase))
            {
                pos += 5;
                return new IfStatement(condition, ParseBlock(s, ref pos, inBlock: true));
            }
            return new IfStatement(condition, new List<Statement> { ParseStatement(s, ref pos) });
        }
        int from = pos;
        // A statement ends at a semicolon, at the END of its block, or where the next IF starts.
        pos = Scan(s, pos + 1, (word, depth, caseDepth) => depth == 0 &&
            (word.Equals("IF", StringComparison.OrdinalIgnoreCase) ||
             word.Equals("END", StringComparison.OrdinalIgnoreCase) && caseDepth == 0), stopAtSemicolon: true);
        return new PlainStatement(s[from..pos].Trim());
    }

    /// <summary>Walks words and parentheses from pos; returns the index where stop says so.</summary>
    private static int Scan(string s, int pos, Func<string, int, int, bool> stop, bool stopAtSemicolon)
    {
        int depth = 0, caseDepth = 0;
        while (pos < s.Length)
        {
            char c = s[pos];
            if (c == '(') depth++;
            else if (c == ')') depth--;
            else if (c == ';' && depth == 0 && stopAtSemicolon) return pos;
            else if (IsWordStart(c) && (pos == 0 || !IsWordChar(s[pos - 1])))
            {
                var word = WordAt(s, pos);
                if (stop(word, depth, caseDepth)) return pos;
                if (word.Equals("CASE", StringComparison.OrdinalIgnoreCase)) caseDepth++;
                else if (word.Equals("END", StringComparison.OrdinalIgnoreCase) && caseDepth > 0) caseDepth--;
                pos += word.Length;
                continue;
            }
            pos++;
        }
        return pos;
    }

    private static bool IsWordStart(char c) => char.IsLetter(c) || c == '_' || c == '@';
    private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '$';

    private static string WordAt(string s, int pos)
    {
        int end = pos;
        while (end < s.Length && IsWordChar(s[end])) end++;
        return s[pos..end];
    }

    // ── Translation ──────────────────────────────────────────
    /// <summary>Rewrites one masked statement or condition into SQLite and restores its literals.</summary>
    public string Translate(string t)
    {
        if (Regex.IsMatch(t, @"^\s*(CREATE|ALTER)\s+TABLE\b", Opts))
        {
            // The seed and increment are dropped: SQLite's AUTOINCREMENT starts at 1 and steps by
            // 1, whatever IDENTITY asked for.
            t = Regex.Replace(t, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", Opts);
            // REAL affinity keeps every DECIMAL value a floating number, so sums come back as decimals.
            t = Regex.Replace(t, @"\bDECIMAL\s*\(\s*(\d+)\s*,\s*(\d+)\s*\)", "DECIMAL_REAL($1,$2)", Opts);
            // The length is kept only as text. SQLite does not enforce it, so an over-long string
            // is stored whole where SQL Server fails the statement.
            t = Regex.Replace(t, @"\bNVARCHAR\s*\(\s*(\d+|MAX)\s*\)", "NVARCHAR($1) COLLATE NOCASE", Opts);
            t = Regex.Replace(t, @"\bDEFAULT\s+CAST\s*\(\s*GETDATE\s*\(\s*\)\s+AS\s+DATE\s*\)", "DEFAULT (date('now','localtime'))", Opts);
            t = Regex.Replace(t, @"\bDEFAULT\s+GETDATE\s*\(\s*\)", $"DEFAULT ({Now})", Opts);
            t = Regex.Replace(t, @"^(\s*ALTER\s+TABLE\s+\w+\s+ADD)\s+(?!COLUMN\b)", "$1 COLUMN ", Opts);
        }

        var top = Regex.Match(t, @"^(\s*SELECT\s+)TOP\s+(\d+)\s+", Opts);
        // Only TOP followed by a bare number right after SELECT is rewritten; TOP (n) is left
        // unchanged.
        if (top.Success) t = top.Groups[1].Value + t[top.Length..] + " LIMIT " + top.Groups[2].Value;

        t = RewriteCalls(t, "CAST", inner =>
        {
            var m = Regex.Match(inner, @"^(.*)\s+AS\s+DATE\s*$", Opts | RegexOptions.Singleline);
            return m.Success ? $"date({m.Groups[1].Value})" : null;
        });
        t = RewriteCalls(t, "YEAR", inner => $"CAST(strftime('%Y', {inner}) AS INTEGER)");
        t = RewriteCalls(t, "MONTH", inner => $"CAST(strftime('%m', {inner}) AS INTEGER)");
        t = RewriteCalls(t, "DAY", inner => $"CAST(strftime('%d', {inner}) AS INTEGER)");
        t = RewriteCalls(t, "COL_LENGTH", inner =>
        {
            var args = inner.Split(',', 2);
            return $"(SELECT 1 FROM pragma_table_info({args[0].Trim()}) WHERE name={args[1].Trim()})";
        });

        t = Regex.Replace(t, @"\bGETDATE\s*\(\s*\)", Now, Opts);
        t = Regex.Replace(t, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", Opts);
        t = Regex.Replace(t, @"\bISNULL\s*\(", "IFNULL(", Opts);
        // SQLite's LENGTH counts trailing spaces, which T-SQL's LEN leaves out, so "ab " gives 3
        // here and 2 on SQL Server.
        t = Regex.Replace(t, @"\bLEN\s*\(", "LENGTH(", Opts);
        t = Regex.Replace(t, @"\bINFORMATION_SCHEMA\.TABLES\b",
            "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type='table')", Opts);
        t = Regex.Replace(t, @"\bINFORMATION_SCHEMA\.COLUMNS\b",
            "(SELECT m.name AS TABLE_NAME, c.name AS COLUMN_NAME FROM sqlite_master m JOIN pragma_table_info(m.name) c WHERE m.type='table')", Opts);
        t = Regex.Replace(t, @"\bsys\.databases\b", "sys_databases", Opts);
        return Unmask(t);
    }

    /// <summary>
    /// Finds each call NAME(...) with balanced parentheses, inner calls first, and replaces it with
    /// what rewrite returns for its argument text; a null leaves the call as it is.
    /// </summary>
    private static string RewriteCalls(string s, string name, Func<string, string?> rewrite)
    {
        var call = new Regex(@"\b" + name + @"\s*\(", Opts);
        var sb = new StringBuilder();
        int pos = 0;
        for (var m = call.Match(s, pos); m.Success; m = call.Match(s, pos))
        {
            int open = m.Index + m.Length - 1, depth = 0, close = open;
            for (; close < s.Length; close++)
            {
                if (s[close] == '(') depth++;
                else if (s[close] == ')' && --depth == 0) break;
            }
            string inner = RewriteCalls(s[(open + 1)..close], name, rewrite);
            sb.Append(s, pos, m.Index - pos);
            sb.Append(rewrite(inner) ?? s[m.Index..(open + 1)] + inner + ")");
            pos = Math.Min(close + 1, s.Length);
        }
        return sb.Append(s, pos, s.Length - pos).ToString();
    }
}
