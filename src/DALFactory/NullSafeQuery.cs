using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EMSPR.DALFactory
{
    /// <summary>
    /// A query over rows in memory that reads a string method on a NULL column as SQL does:
    /// u.Name.Contains(x) on a row whose Name is NULL is false, not a NullReferenceException; and
    /// compares text with ==, !=, Contains, StartsWith and EndsWith regardless of case, as SQL Server's
    /// default collation does; Contains, StartsWith and EndsWith of a NULL are false, as LIKE NULL is.
    /// </summary>
    public class NullSafeQuery<T> : IOrderedQueryable<T>, IQueryProvider
    {
        private readonly IQueryProvider inner;

        public NullSafeQuery(IQueryable<T> rows) : this(rows.Provider, rows.Expression) { }

        private NullSafeQuery(IQueryProvider inner, Expression expression) { this.inner = inner; Expression = expression; }

        public Expression Expression { get; }
        public Type ElementType { get { return typeof(T); } }
        public IQueryProvider Provider { get { return this; } }

        public IEnumerator<T> GetEnumerator() { return inner.CreateQuery<T>(new Coalesce().Visit(Expression)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) { return new NullSafeQuery<TElement>(inner, expression); }
        public IQueryable CreateQuery(Expression expression) { return inner.CreateQuery(new Coalesce().Visit(expression)); }
        public TResult Execute<TResult>(Expression expression) { return inner.Execute<TResult>(new Coalesce().Visit(expression)); }
        public object Execute(Expression expression) { return inner.Execute(new Coalesce().Visit(expression)); }

        /// <summary>A string property that a method is called on becomes (property ?? "").</summary>
        private class Coalesce : ExpressionVisitor
        {
            private static readonly System.Reflection.MethodInfo TextEquals = typeof(string).GetMethod("Equals", new[] { typeof(string), typeof(string), typeof(StringComparison) });
            private static readonly Type[] TextAndComparison = { typeof(string), typeof(StringComparison) };

            protected override Expression VisitBinary(BinaryExpression node)
            {
                node = (BinaryExpression)base.VisitBinary(node);
                if (node.Left.Type != typeof(string) || node.Right.Type != typeof(string) || (node.NodeType != ExpressionType.Equal && node.NodeType != ExpressionType.NotEqual)) return node;
                Expression same = Expression.Call(TextEquals, node.Left, node.Right, Expression.Constant(StringComparison.OrdinalIgnoreCase));
                return node.NodeType == ExpressionType.Equal ? same : Expression.Not(same);
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                node = (MethodCallExpression)base.VisitMethodCall(node);
                if (!(node.Object is MemberExpression) || node.Object.Type != typeof(string)) return node;
                Expression text = Expression.Coalesce(node.Object, Expression.Constant(""));
                string name = node.Method.Name;
                if (node.Arguments.Count != 1 || node.Arguments[0].Type != typeof(string) || name != "Contains" && name != "StartsWith" && name != "EndsWith")
                    return node.Update(text, node.Arguments);
                Expression arg = node.Arguments[0], ignoreCase = Expression.Constant(StringComparison.OrdinalIgnoreCase);
                Expression match = name == "Contains"
                    ? Expression.GreaterThanOrEqual(Expression.Call(text, typeof(string).GetMethod("IndexOf", TextAndComparison), arg, ignoreCase), Expression.Constant(0))
                    : (Expression)Expression.Call(text, typeof(string).GetMethod(name, TextAndComparison), arg, ignoreCase);
                return Expression.AndAlso(Expression.NotEqual(arg, Expression.Constant(null, typeof(string))), match);
            }
        }
    }
}
