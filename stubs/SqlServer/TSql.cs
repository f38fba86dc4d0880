// Part of the SQL Server stand-in (see ReplacementProvider.cs): rewrites the T-SQL constructs that this project's
// SQL and its scripts use into SQLite's dialect. It is no general T-SQL translator.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerReplacement
{
    public static class TSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase;

        /// <summary>
        /// The batches of a script, split at lines that hold only GO.
        /// </summary>
        public static IEnumerable<string> SplitBatches(string script)
        {
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | Options))
            {
                if (batch.Trim().Length > 0)
                {
                    yield return batch;
                }
            }
        }

        /// <summary>
        /// A parameter value as SQLite stores it: booleans as 1/0, times as sortable text, GUIDs as text.
        /// </summary>
        public static object ToSqlite(object value)
        {
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is Guid) return value.ToString();
            return value;
        }

        public static bool Writes(string sql)
        {
            return Regex.IsMatch(sql, @"\b(INSERT|UPDATE|DELETE|REPLACE|CREATE|DROP|ALTER)\b", Options);
        }

        /// <summary>
        /// Sets string literals aside (N'..' loses its N) so that nothing rewrites their text, and drops comments.
        /// </summary>
        public static string Mask(string sql, List<string> literals)
        {
            string code = Regex.Replace(sql, @"N?'(?:[^']|'')*'|--[^\r\n]*|/\*.*?\*/", m =>
            {
                if (!m.Value.EndsWith("'")) return " ";
                literals.Add(m.Value.StartsWith("N", StringComparison.OrdinalIgnoreCase) ? m.Value.Substring(1) : m.Value);
                return "\u0001" + (literals.Count - 1) + "\u0001";
            }, RegexOptions.Singleline);
            return code;
        }

        /// <summary>
        /// SQL Server compares text with a number as a number: each parameter given a number is one to SQLite too
        /// (CAST(@p AS NUMERIC) makes SQLite compare the other side as a number).
        /// </summary>
        public static string NumericParameters(string sql, IEnumerable<string> names)
        {
            List<string> literals = new List<string>();
            string code = Mask(sql, literals);
            foreach (string name in names)
            {
                code = Regex.Replace(code, Regex.Escape(name) + @"\b", "CAST(" + name + " AS NUMERIC)", Options);
            }
            return Unmask(code, literals);
        }

        public static string Unmask(string code, List<string> literals)
        {
            return Regex.Replace(code, "\u0001(\\d+)\u0001", m => literals[int.Parse(m.Groups[1].Value)]);
        }

        public static string Translate(string sql)
        {
            List<string> literals = new List<string>();
            string code = Mask(sql, literals);
            // Table and index hints.
            code = Regex.Replace(code, @"\bWITH\s*\(\s*(NOLOCK|INDEX\s*\([^)]*\))\s*\)", "", Options);
            code = Regex.Replace(code, @"\(\s*NOLOCK\s*\)", "", Options);
            // The catalogue: sysobjects and sys.objects list the tables (type and xtype U) and views (V); OBJECT_ID('[t]') is its name.
            code = Regex.Replace(code, @"\bsys\s*\.\s*objects\b|\bsysobjects\b",
                "(SELECT name, name AS id, type, type AS xtype FROM (SELECT name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE type END AS type FROM sqlite_master))", Options);
            code = Regex.Replace(code, @"\bOBJECT_ID\s*\(\s*\u0001(\d+)\u0001\s*(,[^)]*)?\)", m =>
            {
                string[] parts = literals[int.Parse(m.Groups[1].Value)].Trim('\'').Replace("[", "").Replace("]", "").Split('.');
                return "'" + parts[parts.Length - 1] + "'";
            }, Options);
            // Other databases: Base..Table and Base.dbo.Table are Base.Table; dbo.Table is Table.
            code = Regex.Replace(code, @"(\[?\w+\]?)\s*\.\s*(\[?dbo\]?)?\s*\.\s*(?=\[?\w)", "$1.", Options);
            code = Regex.Replace(code, @"(?<![\w\].])\[?dbo\]?\.", "", Options);
            code = Regex.Replace(code, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", Options);
            code = Regex.Replace(code, @"\bISNULL\s*\(", "IFNULL(", Options);
            // + beside a string literal joins strings.
            code = Regex.Replace(code, @"(\u0001\d+\u0001)\s*\+", "$1 ||");
            code = Regex.Replace(code, @"\+(?=\s*\u0001\d+\u0001)", "||");
            // + between columns: SQL Server joins two strings and adds two numbers, which only the values tell (TSqlPlus).
            string column = @"(?<![\w@.\]])(?!(?:END|NULL)\b)(?:\[?[^\W\d]\w*\]?\s*\.\s*)?\[?[^\W\d]\w*\]?(?![\w.(\[])";
            code = Regex.Replace(code, @"(?<![*/%\-+|]\s*)" + column + @"(\s*\+\s*" + column + @")+(?!\s*[*/%])", m =>
                m.Value.Split('+').Select(operand => operand.Trim()).Aggregate((sum, operand) => "tsql_plus(" + sum + ", " + operand + ")"), Options);
            // Column types of CREATE TABLE.
            code = Regex.Replace(code, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s*(NOT\s+NULL\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
            code = Regex.Replace(code, @"\(\s*max\s*\)", "", Options);
            code = Regex.Replace(code, @"\bTOP\s+100\s+PERCENT\b", "", Options);
            code = ColumnNames(code);
            // UPDATE a SET a.x = .. FROM t a WHERE ..: SQLite names the alias beside the table and the columns bare.
            code = Regex.Replace(code, @"^(\s*)UPDATE\s+(\w+)\s+SET\s+(.*?)\s+FROM\s+(\[?\w+\]?)\s+(AS\s+)?\2\s+(WHERE\b.*)$", m =>
                m.Groups[1].Value + "UPDATE " + m.Groups[4].Value + " AS " + m.Groups[2].Value + " SET "
                + Regex.Replace(m.Groups[3].Value, @"(^|,)\s*" + m.Groups[2].Value + @"\s*\.\s*", "$1 ", Options) + " " + m.Groups[6].Value, Options | RegexOptions.Singleline);
            // UPDATE a SET a.x = e FROM t a [LEFT] JOIN u b ON c WHERE w: each value comes from a subquery over u (as the
            // left join gives it); an inner join also updates only the rows that have a match.
            code = Regex.Replace(code, @"^(\s*)UPDATE\s+(\w+)\s+SET\s+(.*?)\s+FROM\s+(\[?\w+\]?)\s+(AS\s+)?\2\s+(LEFT\s+(OUTER\s+)?|INNER\s+)?JOIN\s+(\[?\w+\]?)\s+(AS\s+)?(\w+)\s+ON\s+(.*?)\s+(WHERE\b.*)$", m =>
            {
                string from = " FROM " + m.Groups[8].Value + " AS " + m.Groups[10].Value + " WHERE " + m.Groups[11].Value;
                IEnumerable<string> sets = m.Groups[3].Value.Split(',').Select(item =>
                {
                    Match set = Regex.Match(item, @"^\s*(\w+\s*\.\s*)?(\[?\w+\]?)\s*=\s*(.*)$", Options | RegexOptions.Singleline);
                    return set.Groups[2].Value + " = (SELECT " + set.Groups[3].Value + from + ")";
                });
                string where = m.Groups[12].Value.TrimEnd();
                if (!m.Groups[6].Value.StartsWith("LEFT", StringComparison.OrdinalIgnoreCase))
                {
                    where = where.TrimEnd(';') + " AND EXISTS (SELECT 1" + from + ")";
                }
                return m.Groups[1].Value + "UPDATE " + m.Groups[4].Value + " AS " + m.Groups[2].Value + " SET " + string.Join(", ", sets) + " " + where;
            }, Options | RegexOptions.Singleline);
            // DELETE table (T-SQL may leave out FROM).
            code = Regex.Replace(code, @"\bDELETE\s+(?!FROM\b)(?=[\[\w])", "DELETE FROM ", Options);
            code = Top(code);
            code = Functions(code);
            return Unmask(code, literals);
        }

        /// <summary>
        /// A plain column in the list of a statement's SELECT is named as the query writes it, as SQL Server names it
        /// (SQLite would give the name of the table's column): t.contactname becomes t.contactname AS [contactname].
        /// </summary>
        private static string ColumnNames(string code)
        {
            Regex plain = new Regex(@"^\s*(\[?\w+\]?\s*\.\s*)?\[?([^\W\d]\w*)\]?\s*$");
            StringBuilder result = new StringBuilder();
            int depth = 0, copied = 0;
            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (depth == 0 && string.Compare(code, i, "SELECT", 0, 6, StringComparison.OrdinalIgnoreCase) == 0
                    && (i == 0 || !char.IsLetterOrDigit(code[i - 1])) && (i + 6 == code.Length || !char.IsLetterOrDigit(code[i + 6])))
                {
                    Match head = new Regex(@"\GSELECT\s+(DISTINCT\s+)?(TOP\s*\(?\s*[\w@]+\s*\)?\s+)?", Options).Match(code, i);
                    int start = head.Index + head.Length, end = start, inner = 0;
                    for (; end < code.Length; end++)
                    {
                        char e = code[end];
                        if (e == '(') inner++;
                        else if (e == ')' && inner-- == 0) break;
                        else if (inner == 0 && (e == ';' || Regex.IsMatch(code.Substring(end, Math.Min(10, code.Length - end)), @"^(FROM|UNION|INTO|WHERE|ORDER|GROUP)\b", Options)
                            && !char.IsLetterOrDigit(code[end - 1]))) break;
                    }
                    List<string> items = new List<string>();
                    int from = start;
                    inner = 0;
                    for (int k = start; k <= end; k++)
                    {
                        if (k < end && code[k] == '(') inner++;
                        else if (k < end && code[k] == ')') inner--;
                        else if (k == end || (code[k] == ',' && inner == 0))
                        {
                            string item = code.Substring(from, k - from);
                            Match column = plain.Match(item);
                            items.Add(column.Success ? item.TrimEnd() + " AS [" + column.Groups[2].Value + "] " : item);
                            from = k + 1;
                        }
                    }
                    result.Append(code, copied, start - copied).Append(string.Join(",", items));
                    copied = end;
                    i = end - 1;
                }
            }
            return result.Append(code, copied, code.Length - copied).ToString();
        }

        /// <summary>
        /// The T-SQL functions that SQLite names otherwise: CONVERT, CHARINDEX, LEN, RIGHT, CONCAT.
        /// </summary>
        private static string Functions(string code)
        {
            Regex call = new Regex(@"\b(CONVERT|CHARINDEX|LEN|RIGHT|CONCAT)\s*\(", Options);
            MatchCollection matches = call.Matches(code);
            for (int m = matches.Count - 1; m >= 0; m--)
            {
                Match match = matches[m];
                int start = match.Index + match.Length, end = start, depth = 0;
                List<string> arguments = new List<string>();
                for (; end < code.Length; end++)
                {
                    char c = code[end];
                    if (c == '(') depth++;
                    else if (c == ')' && depth-- == 0) break;
                    else if (c == ',' && depth == 0) { arguments.Add(code.Substring(start, end - start).Trim()); start = end + 1; }
                }
                arguments.Add(code.Substring(start, end - start).Trim());
                string replacement;
                switch (match.Groups[1].Value.ToUpperInvariant())
                {
                    case "CHARINDEX":
                        replacement = "instr(" + arguments[1] + ", " + arguments[0] + ")";
                        break;
                    case "RIGHT":
                        replacement = "substr(" + arguments[0] + ", -(" + arguments[1] + "))";
                        break;
                    case "CONCAT":
                        replacement = "(" + string.Join(" || ", arguments.Select(a => "IFNULL(" + a + ", '')")) + ")";
                        break;
                    case "LEN":
                        replacement = "length(" + arguments[0] + ")";
                        break;
                    default:
                        replacement = Convert(arguments);
                        break;
                }
                code = code.Substring(0, match.Index) + replacement + code.Substring(end + 1);
            }
            return code;
        }

        /// <summary>
        /// CONVERT(type, value[, style]): text of a length (style 112 gives yyyymmdd, 23 yyyy-mm-dd), a number, or a date as stored.
        /// </summary>
        private static string Convert(List<string> arguments)
        {
            Match type = Regex.Match(arguments[0], @"^(n?(var)?char|int|bigint|decimal|numeric|float|money|datetime|date)\s*(\(\s*(\d+)[^)]*\))?", Options);
            string name = type.Groups[1].Value.ToLowerInvariant();
            string value = arguments[1];
            if (name.EndsWith("char"))
            {
                if (arguments.Count > 2 && arguments[2] == "112") return "strftime('%Y%m%d', " + value + ")";
                if (arguments.Count > 2 && arguments[2] == "23") return "strftime('%Y-%m-%d', " + value + ")";
                return type.Groups[4].Success ? "substr(CAST(" + value + " AS TEXT), 1, " + type.Groups[4].Value + ")" : "CAST(" + value + " AS TEXT)";
            }
            if (name == "int" || name == "bigint") return "CAST(" + value + " AS INTEGER)";
            if (name == "date") return "substr(" + value + ", 1, 10)";
            if (name == "datetime") return value;
            return "CAST(" + value + " AS REAL)";
        }

        /// <summary>
        /// T-SQL's + where the text does not show the operands' types (two columns): two strings are joined, else the
        /// values are added; NULL with either gives NULL.
        /// </summary>
        [SqliteFunction(Name = "tsql_plus", Arguments = 2, FuncType = FunctionType.Scalar)]
        public sealed class TSqlPlus : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] is DBNull || args[1] is DBNull) return DBNull.Value;
                if (args[0] is string && args[1] is string) return (string)args[0] + (string)args[1];
                if (args[0] is long && args[1] is long) return (long)args[0] + (long)args[1];
                return System.Convert.ToDouble(args[0], CultureInfo.InvariantCulture) + System.Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// SELECT TOP n ... becomes SELECT ... LIMIT n, the LIMIT placed where that SELECT ends: at the parenthesis
        /// that closes it, a semicolon, or the end.
        /// </summary>
        private static string Top(string code)
        {
            Regex top = new Regex(@"\bSELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+|@\w+)\s*\)?\s+", Options);
            Match match;
            while ((match = top.Match(code)).Success)
            {
                string head = "SELECT " + match.Groups[1].Value;
                int end = match.Index + match.Length;
                int depth = 0;
                while (end < code.Length)
                {
                    char c = code[end];
                    if (c == '(') depth++;
                    else if (c == ')' && depth-- == 0) break;
                    else if (c == ';' && depth == 0) break;
                    end++;
                }
                StringBuilder rewritten = new StringBuilder(code);
                rewritten.Insert(end, " LIMIT " + match.Groups[2].Value + " ");
                rewritten.Remove(match.Index, match.Length);
                rewritten.Insert(match.Index, head);
                code = rewritten.ToString();
            }
            return code;
        }
    }
}
