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
    /// [RepositoryCountList] Count数量限制的[数据List]集合方法 泛型接口
    /// </summary>
    public interface IRepository_CountList<TEntity> : IRepository<TEntity> where TEntity : class, IEntity, new()
    {
        /// <summary>
        /// 取集合、附加排序 -异步
        /// </summary>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 取集合、附加排序 -异步
        /// </summary>
        /// <param name="orderByExpressionDictionary">数据排序，key:表达式:value:是降序</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetListAsync(int count, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default);


        /// <summary>
        /// 取集合、附加条件、附加排序 -异步
        /// </summary>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 取集合、附加条件、附加排序 -异步
        /// </summary>
        /// <param name="orderByExpressionDictionary">数据排序，key:表达式:value:是降序</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default);

        /// <summary>
        /// 取集合、附加排序、跳过条数 -异步
        /// </summary>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 取集合、附加排序、跳过条数 -异步
        /// </summary>
        /// <param name="orderByExpressionDictionary">数据排序，key:表达式:value:是降序</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default);


        /// <summary>
        /// 取集合、附加条件、附加排序、跳过条数 -异步
        /// </summary>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 取集合、附加条件、附加排序、跳过条数 -异步
        /// </summary>
        /// <param name="orderByExpressionDictionary">数据排序，key:表达式:value:是降序</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default);


        /// <summary>
        /// 取集合 -异步
        /// </summary>
        /// <param name="orderBySort">数据排序，只支持列名，多列格式["Field1 ASC","Field2 DESC"]</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetListAsync(int count, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 取集合 -异步
        /// </summary>
        /// <param name="orderBySortDictionary">数据排序 key:Field1 value:desc</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetListAsync(int count, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default);

        /// <summary>
        /// 取集合、附加条件、附加排序 -异步
        /// </summary>
        /// <param name="orderBySort">数据排序，只支持列名，多列格式["Field1 ASC","Field2 DESC"]</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 取集合、附加条件、附加排序 -异步
        /// </summary>
        /// <param name="orderBySortDictionary">数据排序 key:Field1 value:desc</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default);


        /// <summary>
        /// 取集合、附加排序、跳过条数 -异步
        /// </summary>
        /// <param name="orderBySort">数据排序，只支持列名，多列格式["Field1 ASC","Field2 DESC"]</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 取集合、附加排序、跳过条数 -异步
        /// </summary>
        /// <param name="orderBySortDictionary">数据排序 key:Field1 value:desc</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default);

        /// <summary>
        /// 取集合、附加条件、附加排序、跳过条数 -异步
        /// </summary>
        /// <param name="orderBySort">数据排序，只支持列名，多列格式["Field1 ASC","Field2 DESC"]</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 取集合、附加条件、附加排序、跳过条数 -异步
        /// </summary>
        /// <param name="orderBySortDictionary">数据排序 key:Field1 value:desc</param>
        /// <returns>数据集合</returns>
        Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default);
    }

    public interface IRepository_CountList<TEntity, TKey> : IRepository_CountList<TEntity>, IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>, new()
    {
    }
}
