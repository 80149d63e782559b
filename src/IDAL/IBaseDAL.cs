/*
 * Reads and writes that every entity DAL offers; BaseDAL<T> implements them by reflection over T,
 * and IBaseService<T> extends this interface with form saving.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EMSPR.IDAL
{
    /// <summary>
    /// Reads and writes the table named after entity T.
    /// </summary>
    public interface IBaseDAL<T> where T : class, new()
    {
        IQueryable<T> IQueryable(Expression<Func<T, bool>> predicate = null);
        /// <summary>
        /// Looks a row up by its single key property; null when no row matches.
        /// </summary>
        T FindEntity(object keyValue);
        T FindEntity(Expression<Func<T, bool>> predicate);
        T FindEntityByNoTracking(Expression<Func<T, bool>> predicate);
        List<T> FindList(Expression<Func<T, bool>> predicate);
        /// <summary>
        /// Runs the given SQL as written and maps its rows to T.
        /// </summary>
        List<T> FindList(string sql, params SqlParameter[] parameters);
        int Insert(T entity);
        int Insert(IEnumerable<T> entities);
        int Update(T entity);
        int Update(IEnumerable<T> entities);
        int Delete(T entity);
        int Delete(Expression<Func<T, bool>> predicate);
    }
}
