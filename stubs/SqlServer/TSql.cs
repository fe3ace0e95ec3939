// Stand-in for SQL Server (see Program.cs): turns the T-SQL that JalbeRa sends into SQLite, and no more.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

static class TSql
{
    const char Mark = '\u0001';

    /// <summary>
    /// Only the rewrites below are made; other T-SQL, such as TOP, reaches SQLite unchanged.
    /// </summary>
    public static string ToSqlite(string sql, string database, string serverName)
    {
        // String literals are set aside so that nothing below touches their text.
        var literals = new List<string>();
        var masked = new StringBuilder();
        for (int i = 0; i < sql.Length; i++)
        {
            if (sql[i] != '\'') { masked.Append(sql[i]); continue; }
            int end = i + 1;
            while (end < sql.Length && !(sql[end] == '\'' && (end + 1 >= sql.Length || sql[end + 1] != '\''))) end += sql[end] == '\'' ? 2 : 1;
            literals.Add(sql.Substring(i, Math.Min(end, sql.Length - 1) - i + 1));
            masked.Append(Mark).Append(literals.Count - 1).Append(Mark);
            i = end;
        }

        string text = masked.ToString().Replace("+", "||");
        text = Regex.Replace(text, @"\bN(?=" + Mark + ")", "");
        text = Regex.Replace(text, @"\bdbo\.", "", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"\bWITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"\bTRUNCATE\s+TABLE\b", "DELETE FROM", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"@@VERSION\b", "('Microsoft SQL Server stand-in (SQLite ' || sqlite_version() || ')')", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"@@SERVERNAME\b", Quote(serverName), RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"\bDB_NAME\s*\(\s*\)", Quote(database), RegexOptions.IgnoreCase);
        // datetime('now') gives UTC as text, while GETDATE in SQL Server gives the local time as a
        // datetime.
        text = Regex.Replace(text, @"\bGETDATE\s*\(\s*\)", "datetime('now')", RegexOptions.IgnoreCase);
        text = Convert(text);

        return Regex.Replace(text, Mark + @"(\d+)" + Mark, m => literals[int.Parse(m.Groups[1].Value)]);
    }

    static string Quote(string value) => "'" + value.Replace("'", "''") + "'";

    /// <summary>CONVERT(type, expression) becomes CAST(expression AS affinity), innermost first.</summary>
    static string Convert(string text)
    {
        Match m;
        while ((m = Regex.Match(text, @"\bCONVERT\s*\(", RegexOptions.IgnoreCase | RegexOptions.RightToLeft)).Success)
        {
            int start = m.Index + m.Length, depth = 0, comma = -1, end = start;
            for (; end < text.Length; end++)
            {
                char c = text[end];
                if (c == '(') depth++;
                else if (c == ',' && depth == 0 && comma < 0) comma = end;
                else if (c == ')' && depth-- == 0) break;
            }
            if (comma < 0 || end >= text.Length) throw new FormatException("Incorrect syntax near 'CONVERT'.");
            string type = text.Substring(start, comma - start).Trim().ToUpperInvariant();
            string expression = text.Substring(comma + 1, end - comma - 1);
            string affinity = type.Contains("CHAR") || type.Contains("TEXT") ? "TEXT"
                : type.Contains("INT") || type.StartsWith("BIT") ? "INTEGER"
                : type.Contains("BINARY") ? "BLOB" : "REAL";
            text = text.Substring(0, m.Index) + "CAST(" + expression + " AS " + affinity + ")" + text.Substring(end + 1);
        }
        return text;
    }
}
