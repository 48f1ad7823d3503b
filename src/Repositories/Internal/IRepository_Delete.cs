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
    /// [RepositoryDel] 数据库访问Del方法 泛型接口
    /// </summary>
    public interface IRepository_Delete<TEntity> : IRepository<TEntity> where TEntity : class, IEntity, new()
    {
        /// <summary>
        /// 删除 -异步
        /// </summary>
        /// <param name="entity">数据实体类</param>
        /// <returns>bool信息</returns>
        Task<bool> DeleteAsync(TEntity entity, CancellationToken cancellationToken = default);

        /// <summary>
        /// 删除集合 -异步
        /// </summary>
        /// <param name="entities">数据实体类集合</param>
        /// <returns>bool信息</returns>
        Task<bool> DeleteListAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default);

        /// <summary>
        /// 删除符合条件 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> DeleteAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default);

        /// <summary>
        /// 根据Id删除 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> DeleteByIdAsync(object id, CancellationToken cancellationToken = default);

        /// <summary>
        /// 根据Id集合删除 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> DeleteByIdsAsync(IEnumerable<object> ids, CancellationToken cancellationToken = default);


        /// <summary>
        /// 物理删除 -异步
        /// </summary>
        /// <param name="entity">数据实体类</param>
        /// <returns>bool信息</returns>
        Task<bool> DeleteRealAsync(TEntity entity, CancellationToken cancellationToken = default);

        /// <summary>
        /// 物理删除集合 -异步
        /// </summary>
        /// <param name="entities">数据实体类集合</param>
        /// <returns>bool信息</returns>
        Task<bool> DeleteRealListAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default);

        /// <summary>
        /// 物理删除符合条件 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> DeleteRealAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default);

        /// <summary>
        /// 根据Id物理删除 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> DeleteRealByIdAsync(object id, CancellationToken cancellationToken = default);

        /// <summary>
        /// 根据Id集合物理删除 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> DeleteRealByIdsAsync(IEnumerable<object> ids, CancellationToken cancellationToken = default);

    }

    /// <summary>
    /// [RepositoryDel] 数据库访问Del方法 泛型接口
    /// </summary>
    public interface IRepository_Delete<TEntity, TKey> : IRepository_Delete<TEntity>, IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>, new()
    {

        #region ById

        /// <summary>
        /// 根据Id删除 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> DeleteByIdAsync(TKey id, CancellationToken cancellationToken = default);

        /// <summary>
        /// 根据Id集合删除 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> DeleteByIdsAsync(IEnumerable<TKey> ids, CancellationToken cancellationToken = default);

        /// <summary>
        /// 根据Id物理删除 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> DeleteRealByIdAsync(TKey id, CancellationToken cancellationToken = default);

        /// <summary>
        /// 根据Id集合物理删除 -异步
        /// </summary>
        /// <returns>bool信息</returns>
        Task<bool> DeleteRealByIdsAsync(IEnumerable<TKey> ids, CancellationToken cancellationToken = default);

        #endregion
    }
}
