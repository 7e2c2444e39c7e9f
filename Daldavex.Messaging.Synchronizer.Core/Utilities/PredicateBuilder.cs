/*
 * Composes boolean expression trees for a single type, so filters can be built up one condition at
 * a time. True is the seed for And chains, and False is the seed for Or chains.
 */
using System;
using System.Linq.Expressions;

namespace Daldavex.Messaging.Synchronizer.Core.Utilities
{
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> True<T>() => f => true;
        public static Expression<Func<T, bool>> False<T>() => f => false;

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1,
                                                            Expression<Func<T, bool>> expr2)
        {
            // expr2 is invoked with expr1's parameter, so the result is one lambda over a single
            // shared parameter.
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters);
            return Expression.Lambda<Func<T, bool>>
                  (Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);

        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expr1,
                                                             Expression<Func<T, bool>> expr2)
        {
            // AndAlso short-circuits, so expr2 runs only when expr1 is true. Starting from True
            // therefore adds no real test.
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters);
            return Expression.Lambda<Func<T, bool>>
                  (Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);
        }
    }
}
