using Clarity.Abp.ORMCore.Repositories.Internal;

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq.Expressions;
using System.Security.Cryptography;

using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;

namespace Clarity.Abp.ORMCore.DbRepositories
{
    /// <summary>
    /// 建立相应的数据匹配操作接口
    /// </summary>
    public interface IDbRepository<TEntity> : IRepository_Single<TEntity>, IRepository_Math<TEntity>, IRepository_List<TEntity>, IRepository_CountList<TEntity>, IRepository_PageList<TEntity>, IRepository_Bulk<TEntity>, IRepository_Insert<TEntity>, IRepository_Update<TEntity>, IRepository_Delete<TEntity>, IDisposable, IUnitOfWorkEnabled where TEntity : class, IEntity, new()
    {
        /// <summary>
        /// 转换为字典
        /// </summary>
        Dictionary<string, bool> ConvertSortingToDictionary(string sorting);
    }

    /// <summary>
    /// 带主键类型的数据匹配操作接口
    /// </summary>
    public interface IDbRepository<TEntity, TKey> : IDbRepository<TEntity>, IRepository_Single<TEntity, TKey>, IRepository_Math<TEntity, TKey>, IRepository_List<TEntity, TKey>, IRepository_CountList<TEntity, TKey>, IRepository_PageList<TEntity, TKey>, IRepository_Bulk<TEntity, TKey>, IRepository_Insert<TEntity, TKey>, IRepository_Update<TEntity, TKey>, IRepository_Delete<TEntity, TKey>, IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>, new()
    {
    }
}
