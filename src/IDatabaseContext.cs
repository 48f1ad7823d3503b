/*
 * Contract for a database context that hands out typed repositories, exposes the current tenant
 * and user, and covers schema creation, saving, transactions and backup. GetDbRepository has two
 * forms: the keyed one requires IEntity<TKey> and returns the keyed repository, and the keyless
 * one only needs IEntity. BeginAsync opens a transaction, optionally with a System.Data
 * IsolationLevel, which CommitAsync or RollbackAsync then ends. CreateDatabaseAsync and
 * BackupDataBaseAsync report their outcome as a bool.
 */
using System;
using System.Data;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using Clarity.Abp.ORMCore.DbRepositories;

using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Clarity.Abp.ORMCore
{
    public interface IDatabaseContext : IDisposable
    {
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

        /// <summary>
        /// 当前租户
        /// </summary>
        ICurrentTenant CurrentTenant { get; }

        /// <summary>
        /// 当前操作人
        /// </summary>
        ICurrentUser CurrentUserService { get; }

        /// <summary>
        /// Receives the EF Core ModelBuilder, the object on which entity mappings, keys and table
        /// names are declared.
        /// </summary>
        void OnModelCreating(ModelBuilder modelBuilder);

        /// <summary>
        /// 对数据库进行创建，并执行添加实体的时候没有创建表的时候对其创建表
        /// </summary>
        Task<bool> CreateDatabaseAsync();

        /// <summary>
        /// 保存更改
        /// </summary>
        Task SaveChangesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 创建数据库上下文事务
        /// </summary>
        Task BeginAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 创建数据库上下文事务(带隔离级别参数的)
        /// </summary>
        Task BeginAsync(IsolationLevel level, CancellationToken cancellationToken = default);

        /// <summary>
        /// 提交数据库上下文更改
        /// </summary>
        Task CommitAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 对数据库上下文回滚
        /// </summary>
        Task RollbackAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 备份数据库
        /// </summary>
        /// <param name="saveFilePath">备份路径</param>
        /// <param name="name">备份名称</param>
        Task<bool> BackupDataBaseAsync(string saveFilePath, string name);
    }
}
