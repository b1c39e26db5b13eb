// Part of the SQL Server stand-in: rewrites the T-SQL that SqlProviderServices generates for
// POSEntities into PostgreSQL. Plain text rules, and a bracket matcher that skips quoted names and
// literals for TOP, APPLY and DATEPART.
using System.Text;
using System.Text.RegularExpressions;

namespace POS.Stubs.SqlServerOnPostgres
{
    public static class TSqlToPostgres
    {
        public static string ParameterName(string name)
        {
            name = name.TrimStart('@');
            return char.IsDigit(name[0]) ? "p" + name : name;
        }

        public static string Translate(string sql)
        {
            sql = QuoteNames(sql);
            // T-SQL lets INTO after INSERT and FROM after DELETE be left out, but PostgreSQL
            // requires both, so they are added at the start of any line that lacks them.
            sql = Regex.Replace(sql, @"^(\s*)INSERT\s+(?!INTO\b)", "$1INSERT INTO ", RegexOptions.Multiline);
            sql = Regex.Replace(sql, @"^(\s*)DELETE\s+(?!FROM\b)", "$1DELETE FROM ", RegexOptions.Multiline);
            // SQL Server reads a new identity back with a SELECT filtered on @@ROWCOUNT and
            // scope_identity(), which PostgreSQL lacks; that SELECT becomes a RETURNING of the
            // same columns.
            sql = Regex.Replace(sql,
                @"\s*SELECT\s+(?<cols>.+?)\s+FROM\s+\S+\s+WHERE\s+@@ROWCOUNT\s*>\s*0\s+AND\s+""\w+""\s*=\s*scope_identity\(\)",
                " RETURNING ${cols}", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            // Style 121 is SQL Server's yyyy-mm-dd hh:mi:ss.mmm layout, which PostgreSQL reads as
            // a timestamp literal by itself, so the style is dropped.
            sql = Regex.Replace(sql, @"convert\s*\(\s*datetime2?\s*,\s*('[^']*')\s*,\s*121\s*\)", "CAST($1 AS timestamp)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bAS\s+(n?varchar\s*\(\s*max\s*\)|nvarchar(\s*\(\s*\d+\s*\))?|varbinary(\s*\(\s*(max|\d+)\s*\))?|datetime2|datetime|bit)(?![\w(])",
                m => "AS " + TypeName(m.Groups[1].Value), RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"@(\d+)\b", "@p$1");
            sql = DatePart(sql);
            sql = Apply(sql);
            sql = Top(sql);
            return sql;
        }

        private static string TypeName(string type)
        {
            type = type.ToLowerInvariant();
            if (type.StartsWith("bit")) return "boolean";
            if (type.StartsWith("datetime")) return "timestamp";
            if (type.StartsWith("varbinary")) return "bytea";
            return "text";
        }

        /// <summary>[name] to "name" and N'text' to 'text', leaving literals as they are.</summary>
        private static string QuoteNames(string sql)
        {
            var result = new StringBuilder(sql.Length);
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    int end = LiteralEnd(sql, i);
                    if (result.Length > 0 && result[result.Length - 1] == 'N' && (result.Length == 1 || !IsWordChar(result[result.Length - 2])))
                        result.Length--;
                    result.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if (c == '[')
                {
                    int end = sql.IndexOf(']', i);
                    result.Append('"').Append(sql, i + 1, end - i - 1).Append('"');
                    i = end;
                }
                else result.Append(c);
            }
            return result.ToString();
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@';
        }

        private static int LiteralEnd(string sql, int start)
        {
            char quote = sql[start];
            int i = start + 1;
            while (i < sql.Length)
            {
                if (sql[i] == quote)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == quote) { i += 2; continue; }
                    return i;
                }
                i++;
            }
            return sql.Length - 1;
        }

        /// <summary>
        /// From position start, inside some parentheses, the index of the ')' that closes them, or
        /// the text's length; quoted names and literals are skipped.
        /// </summary>
        private static int EnclosingEnd(string sql, int start)
        {
            int depth = 0;
            for (int i = start; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'' || c == '"') i = LiteralEnd(sql, i);
                else if (c == '(') depth++;
                else if (c == ')' && depth-- == 0) return i;
            }
            return sql.Length;
        }

        /// <summary>DATEPART (month, x) to an integer date_part('month', x).</summary>
        private static string DatePart(string sql)
        {
            Match m;
            while ((m = Regex.Match(sql, @"\bDATEPART\s*\(\s*(\w+)\s*,", RegexOptions.IgnoreCase)).Success)
            {
                int close = EnclosingEnd(sql, m.Index + m.Length);
                string operand = sql.Substring(m.Index + m.Length, close - m.Index - m.Length);
                // PostgreSQL's date_part returns double precision where DATEPART returns int, so
                // the result is cast back to int.
                sql = sql.Substring(0, m.Index) + "CAST(date_part('" + m.Groups[1].Value.ToLowerInvariant() + "'," + operand + ") AS int)"
                      + sql.Substring(close + 1);
            }
            return sql;
        }

        /// <summary>CROSS APPLY to CROSS JOIN LATERAL; OUTER APPLY (..) AS x to LEFT JOIN LATERAL (..) AS x ON TRUE.</summary>
        private static string Apply(string sql)
        {
            sql = Regex.Replace(sql, @"\bCROSS\s+APPLY\b", "CROSS JOIN LATERAL");
            Match m;
            while ((m = Regex.Match(sql, @"\bOUTER\s+APPLY\s*\(")).Success)
            {
                int close = EnclosingEnd(sql, m.Index + m.Length);
                var alias = Regex.Match(sql.Substring(close + 1), @"^\s*AS\s+""[^""]*""");
                int end = close + 1 + alias.Length;
                sql = sql.Substring(0, m.Index) + "LEFT JOIN LATERAL (" + sql.Substring(m.Index + m.Length, end - m.Index - m.Length)
                      + " ON TRUE" + sql.Substring(end);
            }
            return sql;
        }

        /// <summary>SELECT TOP (n) .. to SELECT .. LIMIT n at the end of that SELECT, innermost last.</summary>
        private static string Top(string sql)
        {
            Match m;
            while ((m = Regex.Match(sql, @"\bTOP\s*\(\s*([^)]+?)\s*\)\s*", RegexOptions.RightToLeft)).Success)
            {
                int end = EnclosingEnd(sql, m.Index + m.Length);
                sql = sql.Substring(0, m.Index) + sql.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd()
                      + " LIMIT " + m.Groups[1].Value + (end < sql.Length ? sql.Substring(end) : "");
            }
            return sql;
        }
    }
}
