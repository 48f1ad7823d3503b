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
    /// [Repositorys] 
    /// </summary>
    public partial interface IRepository_Single<TEntity> : IRepository<TEntity> where TEntity : class, IEntity, new()
    {


        #region Select 

        /// <summary>
        /// 获取单个(首条) -异步
        /// </summary>
        /// <returns>当前数据实体类</returns>
        Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取单个(首条) -异步
        /// </summary>
        /// <param name="orderByExpression">附加排序</param>
        /// <param name="orderByDesc">是否降序</param>
        /// <returns>当前数据实体类</returns>
        Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取单个(首条) -异步
        /// </summary>
        /// <param name="orderBySort">数据排序，列名，格式"Field1 ASC"</param>
        /// <returns>当前数据实体类</returns>
        Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, string orderBySort, CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取单个(首条) -异步
        /// </summary>
        /// <param name="orderByExpressionDictionary">数据排序，key:表达式:value:是降序</param>
        /// <returns>当前数据实体类</returns>
        Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取单个(首条) -异步
        /// </summary>
        /// <param name="orderBySortDictionary">数据排序key:Field1 value:desc</param>
        /// <returns>当前数据实体类</returns>
        Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default);



        #endregion

    }
}
