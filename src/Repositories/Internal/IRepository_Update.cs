/*
 * Update operations: replace one entity or a list, or apply an updateExpression that maps each row
 * matched by whereExpression to its new values. Each reports success only as a bool, so a caller
 * cannot tell from the result how many rows changed. For counts, use BulkUpdateAsync in the bulk
 * group.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Clarity.Abp.ORMCore.Repositories.Internal
{
    /// <summary>
    /// [RepositoryUpd] 数据库访问Upd方法 泛型接口
    /// </summary>
    public interface IRepository_Update<TEntity> : IRepository<TEntity> where TEntity : class, IEntity, new()
    {
        /// <summary>
        /// 修改 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> UpdateAsync(TEntity entity, CancellationToken cancellationToken = default);

        /// <summary>
        /// 修改集合 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> UpdateListAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default);

        /// <summary>
        /// 修改符合条件 -异步
        /// </summary>
        /// <remarks>
        /// 最多更新1000条(防无条件更新的保险条件)；不允许修改tf_key 字段
        /// </remarks>
        /// <param name="updateExpression">新的实体或值</param>
        /// <returns>bool信息</returns>
        Task<bool> UpdateAsync(Expression<Func<TEntity, TEntity>> updateExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Adds no members; it only ties the update group to ABP's keyed IRepository&lt;TEntity,
    /// TKey&gt; so that the keyed repository interfaces can include it.
    /// </summary>
    public interface IRepository_Update<TEntity, TKey> : IRepository_Update<TEntity>, IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>, new()
    {
    }
}
