/*
 * Maps entity types to tables and DataTable rows to entities by reflection. TableName, KeyName and
 * Columns read the mapping, and ToEntity and ToList fill entities from rows through ChangeType.
 * ToDataSet reads every result set of a reader into a DataSet, also passing values through
 * ChangeType when the reader's value does not fit the column type. A property becomes a column
 * only when it is public, readable, writable, not an indexer and of a scalar type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using Mirara.DataAccess.Attributes;

namespace Mirara.DataAccess
{
    /// <summary>
    /// How an entity maps to its table: the table named by [Description], the key named by [PrimaryKey], a column
    /// for each public scalar property.
    /// </summary>
    public static class EntityMapping
    {
        /// <summary>
        /// The Description attribute is looked up with inheritance; a missing or empty description
        /// falls back to the class name, so an unmarked class Foo maps to table Foo.
        /// </summary>
        public static string TableName(Type type)
        {
            DescriptionAttribute description = type.GetCustomAttributes(typeof(DescriptionAttribute), true).OfType<DescriptionAttribute>().FirstOrDefault();
            return description != null && !string.IsNullOrEmpty(description.Description) ? description.Description : type.Name;
        }

        /// <summary>
        /// Without a PrimaryKey attribute the key column is "ID".
        /// </summary>
        public static string KeyName(Type type)
        {
            PrimaryKeyAttribute key = type.GetCustomAttributes(typeof(PrimaryKeyAttribute), true).OfType<PrimaryKeyAttribute>().FirstOrDefault();
            return key != null ? key.Name : "ID";
        }

        /// <summary>
        /// Properties of class or collection types are left out, so they are never read from or
        /// written to a row.
        /// </summary>
        public static IEnumerable<PropertyInfo> Columns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsScalar(p.PropertyType));
        }

        private static bool IsScalar(Type type)
        {
            // Nullable types are unwrapped first, so int? counts as scalar just as int does.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(byte[]);
        }

        /// <summary>
        /// The value of a column as the property's type; DBNull gives the type's default.
        /// </summary>
        public static object ChangeType(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value == DBNull.Value)
            {
                // A non-nullable value type gets its default (0 for int, false for bool); a
                // reference or nullable type gets null.
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target == typeof(string))
            {
                // DateTime becomes text in a fixed "yyyy-MM-dd HH:mm:ss" form; other values use
                // ToString.
                return value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : value.ToString();
            }
            if (target == typeof(bool) && value is string)
            {
                string text = ((string)value).Trim();
                // Only "1" and "true" in any case give true; "0", "yes" and "" all give false.
                // This check comes before the empty-string one, so "" for bool? gives false, not
                // null.
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            if (value is string && ((string)value).Length == 0)
            {
                // An empty string for any other non-string target counts as null: "" gives 0 for
                // int and null for int?.
                return ChangeType(null, type);
            }
            if (target.IsEnum)
            {
                // A string is parsed as an enum name; any other value is converted to a long and
                // taken as the enum's number.
                return value is string ? Enum.Parse(target, (string)value) : Enum.ToObject(target, Convert.ToInt64(value));
            }
            if (target == typeof(Guid))
            {
                return new Guid(value.ToString());
            }
            // Everything else goes through Convert.ChangeType, for example a long 5 into an int
            // property; a value that cannot convert throws.
            return Convert.ChangeType(value, target);
        }

        public static T ToEntity<T>(DataRow row) where T : new()
        {
            T entity = new T();
            foreach (PropertyInfo property in Columns(typeof(T)))
            {
                // A property without a matching column keeps the value the parameterless
                // constructor gave it.
                if (row.Table.Columns.Contains(property.Name))
                {
                    property.SetValue(entity, ChangeType(row[property.Name], property.PropertyType), null);
                }
            }
            return entity;
        }

        public static List<T> ToList<T>(DataTable table) where T : new()
        {
            List<T> list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                list.Add(ToEntity<T>(row));
            }
            return list;
        }

        /// <summary>
        /// Every result set of a reader, one DataTable each; a repeated column name gets a number behind it.
        /// </summary>
        public static DataSet ToDataSet(IDataReader reader)
        {
            DataSet dataSet = new DataSet();
            // A do-while loop, because the reader already stands on its first result set and
            // NextResult only advances to the next one.
            do
            {
                // Tables are named Table, Table1, Table2 and so on, counting only the tables
                // already added.
                DataTable table = new DataTable(dataSet.Tables.Count == 0 ? "Table" : "Table" + dataSet.Tables.Count);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    string unique = name;
                    // Repeated names get the first free number: three columns named ID become ID,
                    // ID1 and ID2.
                    for (int n = 1; table.Columns.Contains(unique); n++)
                    {
                        unique = name + n;
                    }
                    table.Columns.Add(unique, reader.GetFieldType(i) ?? typeof(object));
                }
                // One buffer serves every row; Rows.Add copies its values into the new row.
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    for (int i = 0; i < values.Length; i++)
                    {
                        DataColumn column = table.Columns[i];
                        if (values[i] != DBNull.Value && values[i] != null && !column.DataType.IsInstanceOfType(values[i]))
                        {
                            try
                            {
                                // Only a value that is neither null nor DBNull and not already of
                                // the column's type is converted.
                                values[i] = ChangeType(values[i], column.DataType);
                            }
                            catch (Exception)
                            {
                                // A column's type can only change while the table holds no rows,
                                // so a failing conversion on a later row is rethrown.
                                if (table.Rows.Count > 0)
                                {
                                    throw;
                                }
                                // On the first row a failing conversion widens the column to
                                // object and keeps the raw value.
                                column.DataType = typeof(object);
                            }
                        }
                    }
                    table.Rows.Add(values);
                }
                // A result set with no fields is left out, and since table names come from
                // Tables.Count, names stay consecutive.
                if (reader.FieldCount > 0)
                {
                    dataSet.Tables.Add(table);
                }
            } while (reader.NextResult());
            return dataSet;
        }
    }
}
