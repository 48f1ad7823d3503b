using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Clarity.Abp.ORMCore.Repositories.Internal
{
    /// <summary>
    /// [RepositoryIns] 数据库访问Ins方法 泛型接口
    /// </summary>
    public interface IRepository_Insert<TEntity> : IRepository<TEntity>, IRepository where TEntity : class, IEntity, new()
    {
        /// <summary>
        /// 新增 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> InsertAsync(TEntity entity, CancellationToken cancellationToken = default);

        /// <summary>
        /// 新增集合 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> InsertListAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default);

        /// <summary>
        /// 新增或更新 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> InsertOrUpdateAsync(TEntity entity, CancellationToken cancellationToken = default);

        /// <summary>
        /// 新增或更新集合 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> InsertOrUpdateListAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default);


        /// <summary>
        /// 返回一个Int32类型数 -异步
        /// </summary>
        /// <returns>自增列</returns>
        Task<int> InsertReturnIdentityAsync(TEntity entity, CancellationToken cancellationToken = default);

        /// <summary>
        /// 返回一个Int64类型数 -异步
        /// </summary>
        /// <returns>自增列</returns>
        Task<long> InsertReturnBigIdentityAsync(TEntity entity, CancellationToken cancellationToken = default);

        /// <summary>
        /// 返回一个当前实体 -异步
        /// </summary>
        Task<TEntity> InsertReturnEntityAsync(TEntity entity, CancellationToken cancellationToken = default);
    }

    public interface IRepository_Insert<TEntity, TKey> : IRepository_Insert<TEntity>, IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>, new()
    {
    }
}
