using Clarity.Abp.ORMCore.Data;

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
    /// [RepositoryPageList] PageList集合方法 泛型接口
    /// </summary>
    public interface IRepository_PageList<TEntity> : IRepository<TEntity> where TEntity : class, IEntity, new()
    {
        /// <summary>
        /// 分页 -异步
        /// </summary>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">显示条数</param>
        Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, CancellationToken cancellationToken = default);

        /// <summary>
        /// 分页 -异步
        /// </summary>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">显示条数</param>
        Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 分页 -异步
        /// </summary>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">显示条数</param>
        /// <param name="orderByExpressionDictionary">数据排序，key:表达式:value:是降序</param>
        Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default);


        /// <summary>
        /// 分页 -异步
        /// </summary>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">显示条数</param>
        /// <param name="sortColumn">排序</param>
        Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, string sortColumn, bool orderByDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 分页 -异步
        /// </summary>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">显示条数</param>
        /// <param name="orderBySortDictionary">数据排序 key:Field1 value:desc</param>
        Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default);
    }

    public interface IRepository_PageList<TEntity, TKey> : IRepository_PageList<TEntity>, IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>, new()
    {
    }
}
