// Part of the SQL Server stand-in (see ReplacementProvider.cs): rewrites the T-SQL constructs that this project's
// SQL and its scripts use into SQLite's dialect. It is no general T-SQL translator.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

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

        public static string Translate(string sql)
        {
            List<string> literals = new List<string>();
            // String literals are set aside so that nothing below rewrites their text; N'..' loses its N.
            string code = Regex.Replace(sql, @"N?'(?:[^']|'')*'", m =>
            {
                literals.Add(m.Value.StartsWith("N", StringComparison.OrdinalIgnoreCase) ? m.Value.Substring(1) : m.Value);
                return "\u0001" + (literals.Count - 1) + "\u0001";
            });
            code = Regex.Replace(code, @"--[^\r\n]*", "");
            // Table and index hints.
            code = Regex.Replace(code, @"\bWITH\s*\(\s*(NOLOCK|INDEX\s*\([^)]*\))\s*\)", "", Options);
            code = Regex.Replace(code, @"\(\s*NOLOCK\s*\)", "", Options);
            // Other databases: Base..Table and Base.dbo.Table are Base.Table; dbo.Table is Table.
            code = Regex.Replace(code, @"(\[?\w+\]?)\s*\.\s*(\[?dbo\]?)?\s*\.\s*(?=\[?\w)", "$1.", Options);
            code = Regex.Replace(code, @"(?<![\w\].])\[?dbo\]?\.", "", Options);
            code = Regex.Replace(code, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", Options);
            code = Regex.Replace(code, @"\bISNULL\s*\(", "IFNULL(", Options);
            // Column types of CREATE TABLE.
            code = Regex.Replace(code, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s*(NOT\s+NULL\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
            code = Regex.Replace(code, @"\(\s*max\s*\)", "", Options);
            code = Top(code);
            return Regex.Replace(code, "\u0001(\\d+)\u0001", m => literals[int.Parse(m.Groups[1].Value)]);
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
