/*
 * Extension helpers that combine LINQ predicate expressions so query filters can be built step by
 * step. And and Or joining is handed to PredicateBuilder, and True and False give constant
 * predicates to start a chain from.
 */
using System;
using System.Linq.Expressions;

namespace Clarity.Abp
{
    /// <summary>
    /// 查询辅助类
    /// </summary>
    public static class ExpressionHelper
    {
        public static Expression<Func<T, bool>> True<T>()
        {
            return f => true;
        }

        public static Expression<Func<T, bool>> False<T>()
        {
            return f => false;
        }

        public static Expression<Func<T, bool>> AndWith<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            return PredicateBuilder.And(first, second);
        }

        /// <summary>
        /// When whereIF is false, second is ignored and first comes back unchanged, so optional
        /// filters chain without if blocks. For example, q.AndWith(name != null, x =&gt; x.Name ==
        /// name) adds nothing when name is null.
        /// </summary>
        public static Expression<Func<T, bool>> AndWith<T>(this Expression<Func<T, bool>> first, bool whereIF, Expression<Func<T, bool>> second)
        {
            if (whereIF)
            {
                return PredicateBuilder.And(first, second);
            }
            return first;
        }

        public static Expression<Func<T, bool>> OrWith<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            return PredicateBuilder.Or(first, second);
        }

        public static Expression<Func<T, bool>> OrWith<T>(this Expression<Func<T, bool>> first, bool whereIF, Expression<Func<T, bool>> second)
        {
            if (whereIF)
            {
                return PredicateBuilder.Or(first, second);
            }
            return first;
        }
    }
}
