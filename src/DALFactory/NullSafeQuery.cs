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
    /// compares text with == and != regardless of case, as SQL Server's default collation does.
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
                return node.Object is MemberExpression && node.Object.Type == typeof(string)
                    ? node.Update(Expression.Coalesce(node.Object, Expression.Constant("")), node.Arguments) : node;
            }
        }
    }
}
