/*
 * Combines ABP's IRepository with the single, math, list, count-limited list, page, bulk, insert,
 * update and delete operation groups into one repository contract. It also exposes the
 * IDatabaseContext it works with, which is how callers reach transactions, SaveChangesAsync and
 * other repositories. Unlike IDbRepository, it inherits IRepository<TEntity> directly and does not
 * add IUnitOfWorkEnabled. The keyed form adds ABP's keyed IRepository and the keyed groups, so the
 * by-key delete overloads take a TKey instead of an object.
 */
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Clarity.Abp.ORMCore.Repositories
{
    public interface IEntityRepository<TEntity> : IRepository<TEntity>, Internal.IRepository_Single<TEntity>, Internal.IRepository_Math<TEntity>, Internal.IRepository_List<TEntity>, Internal.IRepository_CountList<TEntity>, Internal.IRepository_PageList<TEntity>, Internal.IRepository_Bulk<TEntity>, Internal.IRepository_Insert<TEntity>, Internal.IRepository_Update<TEntity>, Internal.IRepository_Delete<TEntity>, IDisposable where TEntity : class, IEntity, new()
    {
        /// <summary>
        /// Async because obtaining the context goes through the context provider's async lookup.
        /// </summary>
        Task<IDatabaseContext> GetDbContextAsync();

        /// <summary>
        /// 转换为字典
        /// </summary>
        Dictionary<string, bool> ConvertSortingToDictionary(string sorting);
    }

    /// <summary>
    /// Keyed variant: adds the framework's keyed IRepository and the keyed operation groups.
    /// </summary>
    public interface IEntityRepository<TEntity, TKey> : IEntityRepository<TEntity>, IRepository<TEntity, TKey>, Internal.IRepository_Single<TEntity, TKey>, Internal.IRepository_Math<TEntity, TKey>, Internal.IRepository_List<TEntity, TKey>, Internal.IRepository_CountList<TEntity, TKey>, Internal.IRepository_PageList<TEntity, TKey>, Internal.IRepository_Bulk<TEntity, TKey>, Internal.IRepository_Insert<TEntity, TKey>, Internal.IRepository_Update<TEntity, TKey>, Internal.IRepository_Delete<TEntity, TKey> where TEntity : class, IEntity<TKey>, new()
    {
    }
}
