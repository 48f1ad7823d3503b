/*
 * Batch write operations over a sequence of entities. Insert and update each return an
 * affected-row count, while insert-or-update returns a success flag together with separate insert
 * and update counts. These counts are int, unlike the bool results of the single-row insert and
 * update groups.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Clarity.Abp.ORMCore.Repositories.Internal
{
    /// <summary>
    /// [RepositoryBulk] 数据库访问Bulk方法 泛型接口 
    /// </summary>
    public interface IRepository_Bulk<TEntity> : IRepository<TEntity> where TEntity : class, IEntity, new()
    {
        /// <summary>
        /// 批量添加 -异步
        /// </summary>
        /// <returns>返回影响记录数量</returns>
        Task<int> BulkInsertAsync(IEnumerable<TEntity> entitys, CancellationToken cancellationToken = default);

        /// <summary>
        /// 批量修改 -异步
        /// </summary>
        /// <returns>返回影响记录数量</returns>
        Task<int> BulkUpdateAsync(IEnumerable<TEntity> entitys, CancellationToken cancellationToken = default);

        /// <summary>
        /// 批量插入或者更新 -异步
        /// </summary>
        /// <param name="entitys">数据集合</param>
        /// <returns>control是否操作成功，InsertCount新增行数，UpdateCount更新行数</returns>
        Task<(bool control, int insertCount, int updateCount)> BulkInsertOrUpdateAsync(IEnumerable<TEntity> entitys, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Adds no members; it only ties the bulk group to ABP's keyed IRepository.
    /// </summary>
    public interface IRepository_Bulk<TEntity, TKey> : IRepository_Bulk<TEntity>, IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>, new()
    {
    }
}
