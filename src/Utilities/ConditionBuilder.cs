/*
 * Turns a grid's filter conditions into SQL text. Each value is bound as a DbParameter from
 * DbFactory, and only the checked column name and a fixed operator are written inline. Each
 * condition yields its own " AND column op @condN" clause, so the result must follow a WHERE that
 * already has a condition, and the optional ORDER BY comes last.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Mirara.DataAccess;

namespace Mirara.Utilities
{
    /// <summary>
    /// One filter of a grid: the column, the comparison and the value, as the grid's filter JSON gives them,
    /// e.g. {"ParamName":"Status","Operation":"Equal","ParamValue":"1"}.
    /// </summary>
    public class Condition
    {
        public string ParamName { get; set; }
        public string Operation { get; set; }
        public string ParamValue { get; set; }
    }

    public class ConditionBuilder
    {
        /// <summary>
        /// Matched case-insensitively, so "equal" works too; the three LIKE entries differ only in
        /// the wildcards added to the value below.
        /// </summary>
        private static readonly Dictionary<string, string> Operators = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Equal", "=" }, { "NotEqual", "<>" }, { "Greater", ">" }, { "GreaterEqual", ">=" }, { "Less", "<" }, { "LessEqual", "<=" },
            { "Like", "LIKE" }, { "StartWith", "LIKE" }, { "EndWith", "LIKE" }
        };

        /// <summary>
        /// The conditions as " AND column op @parameter" clauses, their parameters added to parameter, and an ORDER BY
        /// when orderField is given.
        /// </summary>
        public static string GetWhereSql(List<Condition> conditions, ref List<DbParameter> parameter, string orderField = "", string orderType = "")
        {
            if (parameter == null)
            {
                parameter = new List<DbParameter>();
            }
            StringBuilder sql = new StringBuilder();
            foreach (Condition condition in conditions ?? new List<Condition>())
            {
                string op;
                // Accepts column names of word characters and dots only, e.g. t.Status; a null
                // name or operation, an unknown operation or any other character throws instead of
                // skipping the condition.
                if (condition.ParamName == null || !Regex.IsMatch(condition.ParamName, @"^[\w.]+$") || condition.Operation == null || !Operators.TryGetValue(condition.Operation, out op))
                {
                    throw new ArgumentException("Bad condition: " + condition.ParamName + " " + condition.Operation);
                }
                // Numbered from the list's current count so names stay unique when parameter
                // already holds entries: with two there, this one is @cond2.
                string name = "@cond" + parameter.Count;
                string value = condition.ParamValue;
                if (condition.Operation.Equals("Like", StringComparison.OrdinalIgnoreCase)) value = "%" + value + "%";
                else if (condition.Operation.Equals("StartWith", StringComparison.OrdinalIgnoreCase)) value = value + "%";
                else if (condition.Operation.Equals("EndWith", StringComparison.OrdinalIgnoreCase)) value = "%" + value;
                sql.Append(" AND " + condition.ParamName + " " + op + " " + name);
                parameter.Add(DbFactory.CreateDbParameter(name, value));
            }
            if (!string.IsNullOrEmpty(orderField))
            {
                sql.Append(" ORDER BY " + orderField + " " + orderType);
            }
            return sql.ToString();
        }
    }
}
