// Stand-in for SQL Server: rewrites the T-SQL that the Data layer sends into SQLite, by rules.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

internal static class Translator
{
    private const RegexOptions I = RegexOptions.IgnoreCase;
    private static readonly Regex LiteralOrComment = new(@"N?'(?:[^']|'')*'|--[^\r\n]*|/\*[\s\S]*?\*/");
    private static readonly Regex Placeholder = new(@"§(\d+)§");
    private static readonly string[] StringFunctions = ["substring", "substr", "tsql_right", "tsql_left", "ltrim", "rtrim", "upper", "lower", "replace"];

    /// <summary>
    /// Removes comments, puts each string literal aside as §n§ (so no rule touches its text) and
    /// splits the batch at semicolons outside parentheses.
    /// </summary>
    public static List<string> Split(string sql, List<string> literals)
    {
        var text = LiteralOrComment.Replace(sql, m =>
        {
            if (!m.Value.EndsWith('\'')) return " ";
            literals.Add(m.Value.StartsWith('N') ? m.Value[1..] : m.Value);
            return $"§{literals.Count - 1}§";
        });
        var statements = new List<string>();
        int depth = 0, start = 0;
        for (int i = 0; i <= text.Length; i++)
        {
            if (i < text.Length && text[i] == '(') depth++;
            else if (i < text.Length && text[i] == ')') depth--;
            else if (i == text.Length || (text[i] == ';' && depth == 0))
            {
                var statement = text[start..i].Trim();
                if (statement.Length > 0) statements.Add(statement);
                start = i + 1;
            }
        }
        return statements;
    }

    public static string Restore(string text, List<string> literals) =>
        Placeholder.Replace(text, m => literals[int.Parse(m.Groups[1].Value)]);

    private static string Unquote(string literal) => literal.Trim('\'').Replace("''", "'");

    /// <summary>"[dbo].[Table]", "dbo.Table" or "N'[dbo].[Table]'" gives "Table".</summary>
    public static string TableName(string name) => Unquote(name.Trim()).Split('.').Last().Trim('[', ']', '"');

    /// <summary>"IF condition statement" gives the condition and the statement.</summary>
    public static (string Condition, string Then)? SplitIf(string statement)
    {
        if (!Regex.IsMatch(statement, @"^IF\b", I)) return null;
        int depth = 0;
        for (int i = 2; i < statement.Length; i++)
        {
            if (statement[i] == '(') depth++;
            else if (statement[i] == ')') depth--;
            else if (depth == 0 && Regex.Match(statement[i..], @"^(CREATE|ALTER|INSERT|UPDATE|DELETE|DROP|SELECT|EXEC)\b", I).Success
                     && !char.IsLetterOrDigit(statement[i - 1]))
                return (statement[2..i].Trim(), statement[i..]);
        }
        return null;
    }

    /// <summary>Rewrites one T-SQL statement (literals set aside) into SQLite.</summary>
    public static string ToSqlite(string s, List<string> literals, string database, IEnumerable<string> databaseNames)
    {
        s = Regex.Replace(s, @"WITH\s*\(\s*NOLOCK\s*\)", "", I);
        s = Regex.Replace(s, @"(\[dbo\]|\bdbo)\.", "", I);
        s = Regex.Replace(s, @"\[([^\]]*)\]", "\"$1\"");
        s = Regex.Replace(s, @"\bINT\s+IDENTITY(\s*\(\s*\d+\s*,\s*\d+\s*\))?\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
        s = Regex.Replace(s, @"\bINCLUDE\s*\([^)]*\)", "", I);
        s = Regex.Replace(s, @"\bISNULL\s*\(", "IFNULL(", I);
        s = Regex.Replace(s, @"\b(RIGHT|LEFT)\s*\(", m => $"tsql_{m.Groups[1].Value.ToLowerInvariant()}(", I);
        s = Regex.Replace(s, @"\bGETUTCDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now')", I);
        s = Regex.Replace(s, @"\bGETDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", I);
        s = Regex.Replace(s, @"\bDB_NAME\s*\(\s*\)", $"'{database.Replace("'", "''")}'", I);
        s = Regex.Replace(s, @"\bsys\.databases\b", "(SELECT " + string.Join(" UNION ALL SELECT ",
            databaseNames.Select(n => $"'{n.Replace("'", "''")}' AS name")) + ")", I);
        s = Regex.Replace(s, @"\bsys\.indexes\b", "(SELECT name FROM sqlite_master WHERE type = 'index')", I);
        s = Regex.Replace(s, @"\bsys\.columns\b",
            "(SELECT m.name AS object_id, c.name AS name FROM sqlite_master m, pragma_table_info(m.name) c WHERE m.type = 'table')", I);
        // OBJECT_ID yields the table name, not the integer SQL Server returns; it still matches
        // the name this stub puts in sys.columns.object_id.
        s = RewriteCalls(s, "OBJECT_ID", a =>
            $"(SELECT name FROM sqlite_master WHERE type IN ('table','view') AND name = '{TableName(Restore(a[0], literals))}' COLLATE NOCASE)");
        s = RewriteCalls(s, "COL_LENGTH", a =>
            $"(SELECT 1 FROM pragma_table_info('{TableName(Restore(a[0], literals))}') WHERE name = {a[1]} COLLATE NOCASE)");
        // SQLite month steps roll past month end (January 31 plus one month lands in March), where
        // SQL Server stops at the month's last day.
        s = RewriteCalls(s, "DATEADD", a => $"strftime('%Y-%m-%d %H:%M:%f', {a[2]}, ({a[1]}) || ' {DateUnit(a[0])}')");
        s = Regex.Replace(s, @"(?<!@)@(\w+)", m => "@" + m.Groups[1].Value.ToLowerInvariant());
        s = Top(s);
        s = Concatenation(s);
        s = SelectAliases(s);
        return Restore(s, literals);
    }

    private static string DateUnit(string unit) => unit.Trim().ToLowerInvariant() switch
    {
        "day" or "dd" or "d" => "days",
        "hour" or "hh" => "hours",
        "minute" or "mi" or "n" => "minutes",
        "second" or "ss" or "s" => "seconds",
        "month" or "mm" or "m" => "months",
        "year" or "yyyy" or "yy" => "years",
        var other => throw new SqlError(155, $"'{other}' is not a recognized dateadd option.")
    };

    /// <summary>Replaces each call name(args) by what rewrite makes of its arguments.</summary>
    private static string RewriteCalls(string s, string name, Func<List<string>, string> rewrite)
    {
        Match m;
        while ((m = Regex.Match(s, $@"\b{name}\s*\(", I)).Success)
        {
            int open = m.Index + m.Length - 1, close = MatchingParen(s, open);
            var args = SplitTopLevel(s[(open + 1)..close], ',');
            s = s[..m.Index] + rewrite(args.Select(a => a.Trim()).ToList()) + s[(close + 1)..];
        }
        return s;
    }

    private static int MatchingParen(string s, int open)
    {
        for (int i = open, depth = 0; i < s.Length; i++)
        {
            if (s[i] == '(') depth++;
            else if (s[i] == ')' && --depth == 0) return i;
        }
        throw new SqlError(102, "Incorrect syntax: unbalanced parentheses.");
    }

    private static List<string> SplitTopLevel(string s, char separator)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '(') depth++;
            else if (s[i] == ')') depth--;
            else if (s[i] == separator && depth == 0) { parts.Add(s[start..i]); start = i + 1; }
        }
        parts.Add(s[start..]);
        return parts;
    }

    /// <summary>"SELECT TOP (n) ..." becomes "SELECT ... LIMIT n" at the end of that SELECT.</summary>
    private static string Top(string s)
    {
        Match m;
        while ((m = Regex.Match(s, @"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?", I)).Success)
        {
            int end = s.Length;
            for (int i = m.Index + m.Length, depth = 0; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')' && depth-- == 0) { end = i; break; }
            }
            s = s[..m.Index] + "SELECT " + s[(m.Index + m.Length)..end] + $" LIMIT {m.Groups[1].Value}" + s[end..];
        }
        return s;
    }

    /// <summary>"+" next to a string literal or a string function joins strings: "||".</summary>
    private static string Concatenation(string s)
    {
        var sb = new StringBuilder(s);
        for (int i = sb.Length - 1; i >= 0; i--)
        {
            // Only a "+" beside a literal or a listed string function becomes "||"; SQLite adds
            // two string columns as numbers.
            if (sb[i] != '+' || !(IsStringBefore(sb.ToString(), i) || IsStringAfter(sb.ToString(), i))) continue;
            sb.Remove(i, 1).Insert(i, "||");
        }
        return sb.ToString();
    }

    private static bool IsStringBefore(string s, int at)
    {
        int i = at - 1;
        while (i >= 0 && char.IsWhiteSpace(s[i])) i--;
        if (i < 0) return false;
        if (s[i] == '§') return true;
        if (s[i] != ')') return false;
        for (int depth = 0; i >= 0; i--)
        {
            if (s[i] == ')') depth++;
            else if (s[i] == '(' && --depth == 0) break;
        }
        var name = Regex.Match(s[..Math.Max(i, 0)], @"(\w+)\s*$");
        return name.Success && StringFunctions.Contains(name.Groups[1].Value.ToLowerInvariant());
    }

    private static bool IsStringAfter(string s, int at)
    {
        var next = Regex.Match(s[(at + 1)..], @"^\s*(§|(\w+)\s*\()");
        return next.Success && (next.Groups[1].Value == "§" || StringFunctions.Contains(next.Groups[2].Value.ToLowerInvariant()));
    }

    /// <summary>Select items written "alias = expression" become "expression AS alias".</summary>
    private static string SelectAliases(string s)
    {
        var selects = Regex.Matches(s, @"\bSELECT\b", I).Cast<Match>().Reverse();
        foreach (var select in selects)
        {
            int start = select.Index + select.Length, end = s.Length;
            for (int i = start, depth = 0; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')' && depth-- == 0) { end = i; break; }
                else if (depth == 0 && Regex.IsMatch(s[i..], @"^FROM\b", I) && !char.IsLetterOrDigit(s[i - 1])) { end = i; break; }
            }
            var items = SplitTopLevel(s[start..end], ',').Select(item =>
            {
                var m = Regex.Match(item, @"^(\s*)([A-Za-z_]\w*)\s*=(?![=<>])\s*([\s\S]+?)(\s*)$");
                return m.Success ? $"{m.Groups[1].Value}{m.Groups[3].Value} AS {m.Groups[2].Value}{m.Groups[4].Value}" : item;
            });
            s = s[..start] + string.Join(",", items) + s[end..];
        }
        return s;
    }
}
