/*
 * Base class for database contexts that wraps an IDatabaseServices instance created on first use.
 * Every repository, transaction, backup and create call goes through GetDatabaseServices. Under a
 * lock, that method resolves the tenant configuration and picks the connection string named by the
 * class's ConnectionStringName attribute. It then initializes the services with the concrete type
 * and the OnModelCreating callback. OnModelCreating applies each IDbEntityConfiguration
 * implementation found for the context. Dispose releases the services only if they were created.
 */
using Clarity.Abp.ORMCore.DbRepositories;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Clarity.Abp.ORMCore
{
    [ConnectionStringName("Default")]
    public abstract class ClarityDbContext : IDatabaseContext, IDisposable
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; }

        private TenantConfigurationWrapper TenantConfigurationWrapper => LazyServiceProvider.LazyGetRequiredService<TenantConfigurationWrapper>();

        public virtual ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();
        public virtual ICurrentUser CurrentUserService => LazyServiceProvider.GetRequiredService<ICurrentUser>();

        /// <summary>
        /// Null until GetDatabaseServices first succeeds. After that it is never reassigned for the
        /// life of this instance.
        /// </summary>
        private IDatabaseServices _databaseServices = null;

        public virtual IDbRepository<TEntity, TKey> GetDbRepository<TEntity, TKey>() where TEntity : class, IEntity<TKey>, new()
        {
            return GetDatabaseServices().GetDbRepository<TEntity, TKey>();
        }
        public virtual IDbRepository<TEntity> GetDbRepository<TEntity>() where TEntity : class, IEntity, new()
        {
            return GetDatabaseServices().GetDbRepository<TEntity>();
        }

        public ClarityDbContext(IAbpLazyServiceProvider lazyServiceProvider)
        {
            LazyServiceProvider = lazyServiceProvider;
        }

        private IDatabaseServices GetDatabaseServices()
        {
            // Double-checked locking: the outer check skips the lock once initialized. The inner
            // check stops a thread that waited on the lock from initializing a second time.
            if (_databaseServices == null)
            {
                lock (this)
                {
                    if (_databaseServices == null)
                    {
                        var contextType = GetType();
                        var connName = ConnectionStringNameAttribute.GetConnStringName(contextType);

                        // The attribute is read from this concrete type only. When present, the
                        // configuration is fetched with the current tenant cleared and restored
                        // afterwards.
                        if (contextType.IsDefined(typeof(IgnoreMultiTenancyAttribute), false))
                        {
                            using (CurrentTenant.Change(null))
                            {
                                // Blocks on the async configuration lookup because this method is
                                // synchronous; it runs inside the lock, and rethrows the lookup's
                                // own exception.
                                var tenantConfiguration = TenantConfigurationWrapper.GetAsync().GetAwaiter().GetResult();
                                // GetOrDefault yields null when no connection string has this
                                // name, and that null is passed on to Initialize.
                                var connString = tenantConfiguration.ConnectionStrings.GetOrDefault(connName);
                                var databaseServices = LazyServiceProvider.GetRequiredService<IDatabaseServices>();
                                // OnModelCreating is handed over as a callback so entity
                                // configuration runs when the ORM builds its model. The field is
                                // set only once initialized, since other threads read it unlocked.
                                databaseServices.Initialize(GetType(), connString, OnModelCreating);
                                _databaseServices = databaseServices;
                            }
                        }
                        else
                        {
                            // Without the attribute, the tenant active at first use decides the
                            // connection string. That choice then stays with this instance,
                            // because initialization runs only once.
                            var tenantConfiguration = TenantConfigurationWrapper.GetAsync().GetAwaiter().GetResult();
                            var connString = tenantConfiguration.ConnectionStrings.GetOrDefault(connName);
                            var databaseServices = LazyServiceProvider.GetRequiredService<IDatabaseServices>();
                            databaseServices.Initialize(GetType(), connString, OnModelCreating);
                            _databaseServices = databaseServices;
                        }
                    }
                }
            }

            if (_databaseServices == null)
            {
                throw new InvalidOperationException("未能成功创建数据库ORM操作服务!");
            }

            return _databaseServices;
        }

        public virtual async Task<bool> BackupDataBaseAsync(string saveFilePath, string name)
        {
            return await GetDatabaseServices().BackupDataBaseAsync(saveFilePath, name);
        }

        public virtual async Task<bool> CreateDatabaseAsync()
        {
            return await GetDatabaseServices().CreateDatabaseAsync();
        }

        /// <summary>
        /// These transaction methods forward to the services. Like every other member here, each
        /// call triggers initialization if it has not happened yet.
        /// </summary>
        public virtual async Task BeginAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            await this.GetDatabaseServices().BeginAsync(cancellationToken);
        }

        public virtual async Task BeginAsync(System.Data.IsolationLevel level, System.Threading.CancellationToken cancellationToken = default)
        {
            await this.GetDatabaseServices().BeginAsync(level, cancellationToken);
        }

        public virtual async Task CommitAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            await this.GetDatabaseServices().CommitAsync(cancellationToken);
        }

        public virtual async Task RollbackAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            await this.GetDatabaseServices().RollbackAsync(cancellationToken);
        }

        public virtual void Dispose()
        {
            _databaseServices?.Dispose();
        }

        public virtual void OnModelCreating(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
            // Configuration types are collected through the service provider. Null, abstract and
            // interface types are skipped, as are types that do not implement
            // IDbEntityConfiguration.
            var dbEntityConfigurationTypes = DbContextHelper.GetDbContextEntityConfigurationTypes(this.LazyServiceProvider);
            if (dbEntityConfigurationTypes != null && dbEntityConfigurationTypes.Any())
            {
                var dbConfImpType = typeof(IDbEntityConfiguration);
                var currTenant = this.CurrentTenant;
                foreach (var item in dbEntityConfigurationTypes)
                {
                    if (item == null)
                        continue;
                    if (item.IsAbstract || item.IsInterface)
                        continue;
                    if (dbConfImpType.IsAssignableFrom(item))
                    {
                        // A fresh instance is built with the parameterless constructor on every
                        // call and receives the current tenant. A type without such a constructor
                        // makes Activator throw.
                        if (Activator.CreateInstance(item) is not IDbEntityConfiguration config)
                            continue;
                        config.OnModelCreating(modelBuilder, currTenant);
                    }
                }
            }
        }

        public virtual Task SaveChangesAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }
    }
}
