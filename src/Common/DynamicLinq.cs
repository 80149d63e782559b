using System;
using System.Linq.Expressions;

namespace EMSPR.Common
{
    /// <summary>
    /// Builds a filter of T at run time: a parameter, conditions on it joined by Or, the lambda.
    /// </summary>
    public static class DynamicLinq
    {
        public static ParameterExpression CreateLambdaParam<T>(string name)
        {
            return Expression.Parameter(typeof(T), name);
        }

        public static Expression Or(Expression left, Expression right)
        {
            return Expression.OrElse(left, right);
        }

        public static Expression<Func<T, bool>> GenerateTypeLambda<T>(ParameterExpression param, Expression body)
        {
            return Expression.Lambda<Func<T, bool>>(body, param);
        }
    }
}
