/*
 * Extension methods on DataRow read a field by position or by column name. Strings come from
 * Convert.ToString, which gives "" for DBNull. Integers go through ToInt.
 */
using System;
using System.Data;

namespace E9.OP
{
    /// <summary>
    /// Reads a field of a row; an empty field gives "" or 0.
    /// </summary>
    public static class DataHelper
    {
        public static string ReadString(this DataRow row, int index)
        {
            return Convert.ToString(row[index]);
        }

        public static string ReadString(this DataRow row, string column)
        {
            return Convert.ToString(row[column]);
        }

        public static int ReadInt(this DataRow row, int index)
        {
            return ToInt(row[index]);
        }

        public static int ReadInt(this DataRow row, string column)
        {
            return ToInt(row[column]);
        }

        private static int ToInt(object value)
        {
            // DBNull and blank or whitespace strings give 0; any other value goes to
            // Convert.ToInt32, so a string such as "12.5" throws FormatException.
            return value == DBNull.Value || (value is string && ((string)value).Trim().Length == 0) ? 0 : Convert.ToInt32(value);
        }
    }
}
