/*
 * Combines two expression predicates into one that is true when either is true.
 */
using System;
using System.Linq.Expressions;

namespace api.Helpers
{
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            // A new parameter is shared by both sides. Each original lambda is invoked with it, so
            // neither lambda body is rewritten.
            var param = Expression.Parameter(typeof(T));
            // OrElse short-circuits: right is evaluated only when left is false.
            var body = Expression.OrElse(
                Expression.Invoke(left, param),
                Expression.Invoke(right, param)
            );
            return Expression.Lambda<Func<T, bool>>(body, param);
        }
    }
}
