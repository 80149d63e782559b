/*
 * Copies DataTable rows into new objects of T and converts each cell to its property's type.
 * ToList keeps only writable properties whose type IsColumnType accepts and whose column, named by
 * ColumnName, exists in the table. It then sets those properties on each row through ConvertTo.
 * Properties without a matching column keep their default value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace EMSPR.Common
{
    /// <summary>
    /// Maps rows to objects by property name (case-insensitive) and back.
    /// </summary>
    public static class DataMapper
    {
        public static List<T> ToList<T>(DataTable table) where T : new()
        {
            // The properties are resolved once before the loop, so each row only pays for
            // conversions; a property whose column lookup gives null is dropped here.
            var props = typeof(T).GetProperties().Where(p => p.CanWrite && IsColumnType(p.PropertyType))
                .Select(p => new { p, column = table.Columns[ColumnName(p)] }).Where(x => x.column != null).ToList();
            var list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (var x in props)
                    x.p.SetValue(item, ConvertTo(row[x.column], x.p.PropertyType));
                list.Add(item);
            }
            return list;
        }

        /// <summary>The column of a property: its [Column] name, else its own name.</summary>
        public static string ColumnName(PropertyInfo p)
        {
            var column = (System.ComponentModel.DataAnnotations.Schema.ColumnAttribute)Attribute.GetCustomAttribute(p, typeof(System.ComponentModel.DataAnnotations.Schema.ColumnAttribute));
            return column != null && column.Name != null ? column.Name : p.Name;
        }

        public static bool IsColumnType(Type t)
        {
            // A nullable type is judged by its underlying type, so int? is mapped like int.
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid);
        }

        public static object ConvertTo(object value, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            // An empty string counts as no value except for string targets. For an int property it
            // gives 0, and for int? or string it gives null.
            if (value == null || value == DBNull.Value || (t != typeof(string) && value is string s0 && s0.Length == 0))
                return t.IsValueType && t == type ? Activator.CreateInstance(type) : null;
            if (t.IsInstanceOfType(value)) return value;
            if (t == typeof(Guid)) return value is byte[] b ? new Guid(b) : Guid.Parse(value.ToString());
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt32(value));
            // This rule applies only to strings: "1" or "true" in any case gives true and anything
            // else false; numbers go to Convert.ChangeType.
            if (t == typeof(bool) && value is string s) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (t == typeof(string) && value is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss");
            if (t == typeof(DateTime) && value is string ds) return DateTime.Parse(ds, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }
    }
}
