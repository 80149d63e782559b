/*
 * Maps entity T to SQL Server with SQL text built by reflection, and PublicClass runs every
 * statement. The static fields are computed once per T from its properties and shared by all
 * instances; other BaseDAL<> types read them through reflection. Reads go through Load, which
 * fills navigation properties after the rows are mapped. Predicate reads fetch the whole table and
 * filter it in memory. Each write binds one parameter per property, named @Property, while the
 * column name in the SQL comes from DataMapper.ColumnName, so a [Column] name changes only the SQL
 * side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EMSPR.Common;
using EMSPR.IDAL;

namespace EMSPR.DALFactory
{
    /// <summary>
    /// Table = class name, columns = the properties of simple types, key = the property marked
    /// [Key], else ID/Id; an int key is an identity column. Collections of other entities whose
    /// rows carry this entity's key (as Xxx_ID, Xxx being the last part of the class name) are filled.
    /// A property marked [Column] names its column; one marked [DatabaseGenerated] is never written.
    /// </summary>
    public class BaseDAL<T> : IBaseDAL<T> where T : class, new()
    {
        /// <summary>
        /// Placed unescaped inside [...] in every statement, so it must match the table name
        /// exactly; FillCollections also derives the children's foreign-key name from it.
        /// </summary>
        protected static readonly string Table = typeof(T).Name;
        /// <summary>
        /// Key, Written and Form are all picked from this list, so a [NotMapped] property, or one
        /// whose type DataMapper does not take as a column, can never be the key.
        /// </summary>
        protected static readonly PropertyInfo[] Columns = typeof(T).GetProperties()
            .Where(p => p.CanWrite && DataMapper.IsColumnType(p.PropertyType) && !p.IsDefined(typeof(System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute))).ToArray();
        /// <summary>
        /// [Key] wins over a property named ID in any case (Auth_Menu.Menu_ID); with neither, Key
        /// stays null, and every key-based method needs it set. FillCollections reads this field on
        /// other BaseDAL&lt;&gt; types by the name "Key", so renaming it stops references from
        /// filling.
        /// </summary>
        protected static readonly PropertyInfo Key = Columns.FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute)))
            ?? Columns.FirstOrDefault(p => p.Name.Equals("ID", StringComparison.OrdinalIgnoreCase));
        /// <summary>
        /// An int or long key counts as an identity: Insert leaves it out and reads it back with
        /// SCOPE_IDENTITY(); a key of any other type is inserted as the caller set it.
        /// </summary>
        private static bool Identity { get { return Key != null && (Key.PropertyType == typeof(int) || Key.PropertyType == typeof(long)); } }
        /// <summary>
        /// Insert and Update send only these properties, so a [DatabaseGenerated] column is never
        /// written.
        /// </summary>
        private static readonly PropertyInfo[] Written = Columns.Where(p => !p.IsDefined(typeof(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedAttribute))).ToArray();
        /// <summary>
        /// Matched in any case; null when T has no FORMID, which makes DeleteForm answer 0 and
        /// UpdateForm a plain Update.
        /// </summary>
        private static readonly PropertyInfo Form = Columns.FirstOrDefault(c => c.Name.Equals("FORMID", StringComparison.OrdinalIgnoreCase));

        private readonly PublicClass pc = new PublicClass();

        public IQueryable<T> IQueryable(Expression<Func<T, bool>> predicate = null)
        {
            // Every call reads the whole table through Load, children included, and only then
            // filters; NullSafeQuery wraps the rows so the predicate's string tests act as they
            // would in SQL.
            IQueryable<T> all = new NullSafeQuery<T>(Load("select * from [" + Table + "]").AsQueryable());
            return predicate == null ? all : all.Where(predicate);
        }

        private List<T> Load(string sql, params SqlParameter[] parameters)
        {
            List<T> list = pc.ExecuteList<T>(sql, parameters);
            // Runs on every read, including the child reads FillCollections itself makes, so
            // collections fill down the entity tree.
            FillCollections(list);
            return list;
        }

        private static void FillCollections(List<T> list)
        {
            // Without a key there is nothing to match children on; an empty list skips the extra
            // table reads.
            if (Key == null || list.Count == 0) return;
            foreach (PropertyInfo nav in typeof(T).GetProperties().Where(p => p.CanWrite && p.PropertyType.IsGenericType && typeof(IEnumerable).IsAssignableFrom(p.PropertyType)))
            {
                Type child = nav.PropertyType.GetGenericArguments()[0];
                // The text after the last underscore plus _ID: Table Auth_Role gives Role_ID; a
                // name with no underscore, such as Order, gives Order_ID, since LastIndexOf
                // returns -1.
                string fkName = Table.Substring(Table.LastIndexOf('_') + 1) + "_ID";
                PropertyInfo fk = child.GetProperty(fkName);
                // A child type without that property is skipped, as is a collection of
                // non-entities such as List<string>.
                if (fk == null) continue;
                object dal = Activator.CreateInstance(typeof(BaseDAL<>).MakeGenericType(child));
                // Reads the whole child table through BaseDAL<child>.FindList, found by name and
                // signature, so the children's own collections are filled too.
                IEnumerable rows = (IEnumerable)dal.GetType().GetMethod("FindList", new[] { typeof(string), typeof(SqlParameter[]) })
                    .Invoke(dal, new object[] { "select * from [" + child.Name + "]", new SqlParameter[0] });
                var byKey = rows.Cast<object>().ToLookup(r => Convert.ToString(fk.GetValue(r)));
                foreach (T item in list)
                {
                    IList target = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(child));
                    // Key and foreign key are compared as text, so an int 5 matches "5"; a parent
                    // with no children still gets an empty list.
                    foreach (object r in byKey[Convert.ToString(Key.GetValue(item))]) target.Add(r);
                    nav.SetValue(item, target);
                }
            }
            // A reference to another entity by that entity's key (Auth_User_Relation.Role_ID ->
            // Auth_Role); the referenced rows' own collections are left unfilled.
            foreach (PropertyInfo nav in typeof(T).GetProperties().Where(p => p.CanWrite && p.PropertyType.IsClass && p.PropertyType.Namespace == typeof(T).Namespace))
            {
                // Takes the referenced type's key from its static Key field; T must carry a
                // property with that same name to hold the value.
                var key = (PropertyInfo)typeof(BaseDAL<>).MakeGenericType(nav.PropertyType).GetField("Key", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                PropertyInfo fk = key == null ? null : typeof(T).GetProperty(key.Name);
                if (fk == null) continue;
                var rows = ((IEnumerable)typeof(PublicClass).GetMethod("ExecuteList").MakeGenericMethod(nav.PropertyType)
                    .Invoke(new PublicClass(), new object[] { "select * from [" + nav.PropertyType.Name + "]", new SqlParameter[0] }))
                    .Cast<object>().ToLookup(r => Convert.ToString(key.GetValue(r)));
                // The reference stays null when no row has that key; when keys repeat, the first
                // row read wins.
                foreach (T item in list) nav.SetValue(item, rows[Convert.ToString(fk.GetValue(item))].FirstOrDefault());
            }
        }

        public T FindEntity(object keyValue)
        {
            // keyValue is converted to the key's type first, so "12" finds the row of an int key
            // 12.
            return Load("select * from [" + Table + "] where [" + Col(Key) + "]=@key", new SqlParameter("@key", DataMapper.ConvertTo(keyValue, Key.PropertyType))).FirstOrDefault();
        }

        public T FindEntity(Expression<Func<T, bool>> predicate)
        {
            return IQueryable(predicate).FirstOrDefault();
        }

        /// <summary>
        /// Identical to FindEntity(predicate): rows are read afresh on every call.
        /// </summary>
        public T FindEntityByNoTracking(Expression<Func<T, bool>> predicate)
        {
            return IQueryable(predicate).FirstOrDefault();
        }

        public List<T> FindList(Expression<Func<T, bool>> predicate)
        {
            return IQueryable(predicate).ToList();
        }

        public List<T> FindList(string sql, params SqlParameter[] parameters)
        {
            // The caller's SQL goes to Load as written, so it must return T's columns; collections
            // are filled as for any other read.
            return Load(sql, parameters);
        }

        private static string Col(PropertyInfo p)
        {
            return DataMapper.ColumnName(p);
        }

        private static SqlParameter Param(PropertyInfo p, T entity)
        {
            object value = p.GetValue(entity);
            if (value != null && p.PropertyType.IsEnum) value = Convert.ToInt32(value);
            // The parameter takes the property name even where [Column] renames the column; an
            // enum goes as its int value and null as DBNull.
            return new SqlParameter("@" + p.Name, value ?? DBNull.Value);
        }

        public int Insert(T entity)
        {
            var cols = Written.Where(p => !(Identity && p == Key)).ToList();
            string sql = "insert into [" + Table + "] (" + string.Join(",", cols.Select(p => "[" + Col(p) + "]")) + ") values ("
                + string.Join(",", cols.Select(p => "@" + p.Name)) + ")";
            if (!Identity) return pc.ExecuteNonQuery(sql, cols.Select(p => Param(p, entity)).ToArray());
            // Sent in the same batch, so SCOPE_IDENTITY() returns the id this insert created; it
            // arrives as text, is converted to the key's type and set on the entity, and the
            // method answers 1 instead of an affected-row count.
            string id = pc.ExecuteScalar(sql + "; select SCOPE_IDENTITY()", cols.Select(p => Param(p, entity)).ToArray());
            Key.SetValue(entity, DataMapper.ConvertTo(id, Key.PropertyType));
            return 1;
        }

        public int Insert(IEnumerable<T> entities)
        {
            // One statement per entity; the total counts 1 per identity insert and the affected
            // rows otherwise.
            return entities.Sum(e => Insert(e));
        }

        /// <summary>
        /// Properties left null (or a date left default, which SQL Server's datetime cannot hold) keep
        /// their column's value: callers update a row from an entity that carries only what they change
        /// (OrderVCBController's reviews).
        /// </summary>
        public int Update(T entity)
        {
            // For example, an entity with Name "x", an int Qty of 0 and an unset non-nullable date
            // writes only Name and Qty: 0 and false are not null, so they overwrite the column.
            var cols = Written.Where(p => p != Key && p.GetValue(entity) != null && !Equals(p.GetValue(entity), default(DateTime))).ToList();
            string sql = "update [" + Table + "] set " + string.Join(",", cols.Select(p => "[" + Col(p) + "]=@" + p.Name))
                + " where [" + Col(Key) + "]=@" + Key.Name;
            // Parameters come from all columns, not only cols, so the key's @Name is there for the
            // where clause.
            return pc.ExecuteNonQuery(sql, Columns.Select(p => Param(p, entity)).ToArray());
        }

        public int Update(IEnumerable<T> entities)
        {
            return entities.Sum(e => Update(e));
        }

        public int Delete(T entity)
        {
            // Only the key is read from the entity; its other properties may be empty.
            return pc.ExecuteNonQuery("delete from [" + Table + "] where [" + Col(Key) + "]=@" + Key.Name, Param(Key, entity));
        }

        /// <summary>
        /// Deletes the rows of one form (FORMID = formid); a table without FORMID has none.
        /// </summary>
        public int DeleteForm(string formid)
        {
            // formid is converted to FORMID's type; the answer is the number of rows deleted.
            return Form == null ? 0 : pc.ExecuteNonQuery("delete from [" + Table + "] where [" + Col(Form) + "]=@formid", new SqlParameter("@formid", DataMapper.ConvertTo(formid, Form.PropertyType)));
        }

        /// <summary>
        /// Updates the row of one form (FORMID = formid) where the key is another column: the entity
        /// takes that row's key. Answers 0 when the form has no row.
        /// </summary>
        public int UpdateForm(T entity, string formid)
        {
            // In these cases the row is found by the key already on the entity.
            if (Form == null || Form == Key || string.IsNullOrEmpty(formid)) return Update(entity);
            string key = pc.ExecuteScalar("select [" + Col(Key) + "] from [" + Table + "] where [" + Col(Form) + "]=@formid", new SqlParameter("@formid", DataMapper.ConvertTo(formid, Form.PropertyType)));
            if (string.IsNullOrEmpty(key)) return 0;
            Key.SetValue(entity, DataMapper.ConvertTo(key, Key.PropertyType));
            return Update(entity);
        }

        public int Delete(Expression<Func<T, bool>> predicate)
        {
            // Reads the whole table, then deletes each matching row by its key, one statement per
            // row, and sums the counts.
            return IQueryable(predicate).ToList().Sum(e => Delete(e));
        }
    }
}
