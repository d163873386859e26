// Stand-in for the Wlniao library, which no registry here serves: only the members that
// src/chartController.cs calls, written from its calls.
using System;
using System.Linq.Expressions;

namespace Wlniao
{
    public static class Extensions
    {
        /// <summary>
        /// Both conditions as one lambda, with the second's parameter replaced by the first's, so that EF Core translates it
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            var body = new ParameterReplacer { from = second.Parameters[0], to = first.Parameters[0] }.Visit(second.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(first.Body, body), first.Parameters);
        }

        /// <summary>
        /// The Unix seconds of a local time
        /// </summary>
        public static long GetUnix(this DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeSeconds();
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            public ParameterExpression from, to;
            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == from ? to : node;
            }
        }
    }
}
