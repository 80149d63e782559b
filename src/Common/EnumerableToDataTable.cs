using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace EMSPR.Common
{
    /// <summary>
    /// Turns a list of objects (anonymous ones too) into a table: a column per public property.
    /// </summary>
    public static class EnumerableToDataTable
    {
        public static DataTable ConvertToDataTable<T>(this IEnumerable<T> items)
        {
            PropertyInfo[] props = typeof(T).GetProperties();
            DataTable table = new DataTable(typeof(T).Name);
            foreach (PropertyInfo p in props)
                table.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            foreach (T item in items)
            {
                DataRow row = table.NewRow();
                foreach (PropertyInfo p in props) row[p.Name] = p.GetValue(item) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }
    }

    /// <summary>
    /// Turns the rows of a table into entities, by column name.
    /// </summary>
    public static class ToEntity
    {
        public static List<T> GetEntities<T>(this DataTable table) where T : new()
        {
            return DataMapper.ToList<T>(table);
        }
    }
}
