/*
 * Aggregate queries for an entity. CountAsync returns an int, which cannot hold more than
 * 2,147,483,647 rows, so LongCountAsync exists for larger tables; both have forms with and without
 * a predicate. Sum, Average, Max and Min all require a whereExpression and return the same type
 * the keyExpression selects. TSumKey must implement IComparable, IComparable<T>, IConvertible and
 * IEquatable<T>: int, long, decimal, double, DateTime and string qualify, but nullable types such
 * as int? do not, because Nullable<T> implements none of these. Because the result type is
 * TSumKey, averaging an int column yields an int, not a double.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Clarity.Abp.ORMCore.Repositories.Internal
{
    /// <summary>
    /// [RepositoryMath] 数据库访问Math方法 泛型接口
    /// </summary>
    public interface IRepository_Math<TEntity> : IRepository<TEntity> where TEntity : class, IEntity, new()
    {
        #region Count

        /// <summary>
        /// 取总数 -异步
        /// </summary>
        /// <returns>总数</returns>
        Task<int> CountAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 取总数、附加条件 -异步
        /// </summary>
        /// <returns>总数</returns>
        Task<int> CountAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default);


        /// <summary>
        /// 取总数 long -异步
        /// </summary>
        /// <returns>总数</returns>
        Task<long> LongCountAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 取总数、附加条件 long -异步
        /// </summary>
        /// <returns>总数</returns>
        Task<long> LongCountAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default);

        #endregion 

        /// <summary>
        /// 求和、附加条件 -异步 
        /// </summary>
        /// <returns>总数</returns>
        Task<TSumKey> SumAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
            where TSumKey : IComparable, IComparable<TSumKey>, IConvertible, IEquatable<TSumKey>;

        /// <summary>
        /// 求平均值、附加条件 -异步 
        /// </summary>
        Task<TSumKey> AverageAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
            where TSumKey : IComparable, IComparable<TSumKey>, IConvertible, IEquatable<TSumKey>;


        /// <summary>
        /// 获取最大值、附加条件 -异步 
        /// </summary>
        Task<TSumKey> MaxAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
            where TSumKey : IComparable, IComparable<TSumKey>, IConvertible, IEquatable<TSumKey>;


        /// <summary>
        /// 获取最小值、附加条件 -异步 
        /// </summary>
        Task<TSumKey> MinAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
            where TSumKey : IComparable, IComparable<TSumKey>, IConvertible, IEquatable<TSumKey>;
    }

    /// <summary>
    /// Adds no members; it exists so the keyed repository interfaces can list the math group
    /// alongside ABP's keyed IRepository&lt;TEntity, TKey&gt;.
    /// </summary>
    public interface IRepository_Math<TEntity, TKey> : IRepository_Math<TEntity>, IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>, new()
    {
    }
}
