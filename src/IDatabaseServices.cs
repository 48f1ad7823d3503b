using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

using Clarity.Abp.ORMCore.DbRepositories;

using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Clarity.Abp.ORMCore
{
    /// <summary>
    /// 数据库服务
    /// </summary>
    public interface IDatabaseServices : IDisposable, IUnitOfWorkManagerAccessor, IUnitOfWorkEnabled
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="contextType">数据库链接上下文类型</param>
        /// <param name="connectionString">链接字符串</param>
        /// <param name="func">模型创建</param>
        void Initialize(Type contextType, string connectionString, Action<ModelBuilder> func);

        /// <summary>
        /// 当前租户
        /// </summary>
        ICurrentTenant CurrentTenant { get; }

        /// <summary>
        /// 当前操作人
        /// </summary>
        ICurrentUser CurrentUserService { get; }

        /// <summary>
        /// 时钟
        /// </summary>
        IClock Clock { get; }

        /// <summary>
        /// 创建数据库
        /// </summary>
        Task<bool> CreateDatabaseAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 创建事务
        /// </summary>
        Task BeginAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 创建事务(带隔离级别参数的)
        /// </summary>
        Task BeginAsync(IsolationLevel level, CancellationToken cancellationToken = default);

        /// <summary>
        /// 提交事务
        /// </summary>
        Task CommitAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 回滚事务
        /// </summary>
        Task RollbackAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 备份数据库
        /// </summary>
        /// <param name="saveFilePath">备份路径</param>
        /// <param name="name">备份名称</param>
        Task<bool> BackupDataBaseAsync(string saveFilePath, string name);

        /// <summary>
        /// 获取仓储
        /// </summary>
        IDbRepository<TEntity, TKey> GetDbRepository<TEntity, TKey>()
            where TEntity : class, IEntity<TKey>, new();

        /// <summary>
        /// 获取仓储
        /// </summary>
        IDbRepository<TEntity> GetDbRepository<TEntity>()
            where TEntity : class, IEntity, new();
    }
}
