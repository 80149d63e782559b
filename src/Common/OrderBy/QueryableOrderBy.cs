/*
 * Sorts a query by a property chosen by name at run time, building the key lambda and the
 * Queryable call as an expression tree so the query's provider can translate it.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EMSPR.Common.OrderBy
{
    public static class QueryableOrderBy
    {
        /// <summary>
        /// Sorts by the property named sortItem (case ignored): ascending for sortType "asc",
        /// descending otherwise.
        /// </summary>
        public static IQueryable<T> OrderBySelf<T>(this IQueryable<T> query, string sortItem, string sortType)
        {
            // An unknown name leaves property null, and Expression.Property then throws.
            PropertyInfo property = typeof(T).GetProperty(sortItem, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            ParameterExpression row = Expression.Parameter(typeof(T), "u");
            LambdaExpression key = Expression.Lambda(Expression.Property(row, property), row);
            string method = string.Equals(sortType, "asc", System.StringComparison.OrdinalIgnoreCase) ? "OrderBy" : "OrderByDescending";
            // The type arguments are T and the property's type, for example OrderBy<T, int> for an
            // int property.
            return query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), property.PropertyType },
                query.Expression, Expression.Quote(key)));
        }
    }
}
