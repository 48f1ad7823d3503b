/*
 * Supplies the database context for the current unit of work, creating it at most once per cache
 * key and reusing it for later calls in that unit. GetDbContextAsync resolves the connection
 * string and builds a key from tenant, context type and connection string. It then looks that key
 * up among the unit's database APIs. On a miss, a transactional unit registers a transaction API
 * under a CT_-prefixed key and begins a transaction; otherwise the context comes straight from the
 * unit's service provider. The connection string reaches the creation path through an
 * OrmDbContextCreationContext scope.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Data;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Clarity.Abp.ORMCore;
using Clarity.Abp.ORMCore.Uow;

namespace Clarity.Abp.SqlSugarCore.Uow
{
    /// <summary>
    /// 工作单元EF Core数据上下文提供程序
    /// </summary>
    public class UnitOfWorkDatabaseContextProvider : IDatabaseContextProvider
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; }

        /// <summary>
        /// Each of these services is fetched through LazyServiceProvider on every access rather
        /// than captured in the constructor.
        /// </summary>
        private TenantConfigurationWrapper _tenantConfigurationWrapper => LazyServiceProvider.GetRequiredService<TenantConfigurationWrapper>();
        private IUnitOfWorkManager _unitOfWorkManager => LazyServiceProvider.GetRequiredService<IUnitOfWorkManager>();
        private IConnectionStringResolver _connectionStringResolver => LazyServiceProvider.GetRequiredService<IConnectionStringResolver>();
        private ICurrentTenant _currentTenant => LazyServiceProvider.GetRequiredService<ICurrentTenant>();

        private IEfCoreDbContextTypeProvider _dbContextTypeProvider => LazyServiceProvider.GetRequiredService<IEfCoreDbContextTypeProvider>();

        public UnitOfWorkDatabaseContextProvider(IAbpLazyServiceProvider lazyServiceProvider)
        {
            LazyServiceProvider = lazyServiceProvider;
        }

        public virtual async Task<TDbContext> GetDbContextAsync<TDbContext>() where TDbContext : IDatabaseContext
        {
            // The requested type is mapped to the concrete context type. That type's
            // ConnectionStringName attribute names the connection string; ClarityDbContext
            // declares Default.
            var targetDbContextType = _dbContextTypeProvider.GetDbContextType(typeof(TDbContext));

            var connectionStringName = ConnectionStringNameAttribute.GetConnStringName(targetDbContextType);
            string connectionString = await ResolveConnectionStringAsync<TDbContext>(connectionStringName);

            var dbContextKey = GetCacheKey<TDbContext>(targetDbContextType, connectionString);

            var unitOfWork = _unitOfWorkManager.Current;
            // Resolution runs before this check, but no context is created or cached without an
            // active unit of work. Code on a new thread must start its own unit first.
            if (unitOfWork is null)
            {
                throw new AbpException("DbContext 只能在工作单元内工作，当前DbContext没有工作单元，如需创建新线程并发操作，请手动创建工作单元");
            }

            // On a cache hit, the same context instance is returned for every request with the
            // same tenant, type and connection string within this unit of work.
            var databaseApi = unitOfWork.FindDatabaseApi(dbContextKey);
            if (databaseApi == null)
            {
                var orm = new OrmDatabaseApi(await CreateDbContextAsync<TDbContext>(unitOfWork, connectionStringName, connectionString));
                unitOfWork.AddDatabaseApi(dbContextKey, orm);

                return (TDbContext)orm.DbContext;
            }

            return (TDbContext)((OrmDatabaseApi)databaseApi).DbContext;
        }

        protected virtual async Task<TDbContext> CreateDbContextAsync<TDbContext>(IUnitOfWork unitOfWork,
            string connectionStringName,
            string connectionString)
            where TDbContext : IDatabaseContext
        {
            var creationContext = new OrmDbContextCreationContext(
                connectionStringName,
                connectionString
            );

            // The creation context is active only inside this using block.
            // CreateDbContextWithTransactionAsync reads ConnectionString from
            // OrmDbContextCreationContext.Current, so it must run within this scope.
            using (OrmDbContextCreationContext.Use(creationContext))
            {
                return await CreateDbContextAsync<TDbContext>(unitOfWork);
            }
        }

        protected virtual async Task<TDbContext> CreateDbContextAsync<TDbContext>(IUnitOfWork unitOfWork) where TDbContext : IDatabaseContext
        {
            if (unitOfWork.Options.IsTransactional)
            {
                return await CreateDbContextWithTransactionAsync<TDbContext>(unitOfWork);
            }

            return unitOfWork.ServiceProvider.GetRequiredService<TDbContext>();
        }

        protected virtual async Task<TDbContext> CreateDbContextWithTransactionAsync<TDbContext>(IUnitOfWork unitOfWork) where TDbContext : IDatabaseContext
        {
            var targetDbContextType = _dbContextTypeProvider.GetDbContextType(typeof(TDbContext));


            // This is the database API key with a CT_ prefix, so the transaction entry and the
            // database entry for one context share tenant, type and connection string but stay
            // separate.
            var transactionApiKey = $"CT_{GetCacheKey<TDbContext>(targetDbContextType, OrmDbContextCreationContext.Current.ConnectionString)}";

            var activeTransaction = unitOfWork.FindTransactionApi(transactionApiKey) as OrmTransactionApi;
            if (activeTransaction == null)
            {
                var dbContext = unitOfWork.ServiceProvider.GetRequiredService<TDbContext>();


                // The transaction API is registered before the transaction begins, so the entry is
                // already in the unit of work even if BeginAsync throws.
                unitOfWork.AddTransactionApi(
                    transactionApiKey,
                    new OrmTransactionApi(dbContext)
                );
                // An isolation level set in the unit's options is passed on; without one, the
                // context's parameterless BeginAsync is used.
                if (unitOfWork.Options.IsolationLevel.HasValue)
                {
                    await dbContext.BeginAsync(unitOfWork.Options.IsolationLevel.Value);
                }
                else
                {
                    await dbContext.BeginAsync();
                }
                return dbContext;
            }

            return (TDbContext)((OrmTransactionApi)activeTransaction).GetDbContext();
        }

        protected virtual string GetCacheKey<TDbContext>(Type targetDbContextType, string connectionString)
            where TDbContext : IDatabaseContext
        {
            // For a TDbContext marked IgnoreMultiTenancy, the tenant part is null, which
            // ConnectionConfigCache replaces with DefaultTenantId, so all tenants share one key.
            // The attribute must sit on TDbContext itself, because inherited attributes are not
            // checked.
            if (typeof(TDbContext).IsDefined(typeof(IgnoreMultiTenancyAttribute), false))
            {
                return ConnectionConfigCache.GetCacheKey(null, targetDbContextType, connectionString);
            }
            return ConnectionConfigCache.GetCacheKey(_currentTenant?.Id, targetDbContextType, connectionString);
        }

        /// <summary>
        /// 解析连接字符串 
        /// 当启用租户 且 启动独立数据库架构，则根据租户ID 获取其 DbConnectionString
        /// </summary>
        /// <param name="connectionStringName"></param>
        /// <returns></returns>
        protected virtual async Task<string> ResolveConnectionStringAsync<TDbContext>(string connectionStringName)
            where TDbContext : IDatabaseContext
        {
            // Marked contexts resolve their connection string with the current tenant cleared. The
            // previous tenant is restored when the using block ends.
            if (typeof(TDbContext).IsDefined(typeof(IgnoreMultiTenancyAttribute), false))
            {
                using (_currentTenant.Change(null))
                {
                    return await _connectionStringResolver.ResolveAsync(connectionStringName);
                }
            }
            return await _connectionStringResolver.ResolveAsync(connectionStringName);

        }
    }
}
