// Stand-in for the ABP package Volo.Abp.Data, which no registry here serves.
// Own code written from this project's callers: connection string names and their resolution,
// the data seeder and the common table prefix.
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Volo.Abp.Data
{
    /// <summary>
    /// Names the connection string of a database context; subclasses inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ConnectionStringNameAttribute : Attribute
    {
        public string Name { get; }

        public ConnectionStringNameAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The attribute's name, or the type's full name when the type has none.
        /// </summary>
        public static string GetConnStringName(Type type)
        {
            return type.GetCustomAttribute<ConnectionStringNameAttribute>(true)?.Name ?? type.FullName;
        }
    }

    public interface IConnectionStringResolver
    {
        Task<string> ResolveAsync(string connectionStringName = null);
    }

    /// <summary>
    /// The current tenant's string, else the host's ConnectionStrings:{name}, else the host's Default.
    /// </summary>
    public class DefaultConnectionStringResolver : IConnectionStringResolver, ITransientDependency
    {
        private readonly IConfiguration _configuration;
        private readonly ICurrentTenant _currentTenant;
        private readonly ITenantStore _tenantStore;

        public DefaultConnectionStringResolver(IConfiguration configuration, ICurrentTenant currentTenant, ITenantStore tenantStore)
        {
            _configuration = configuration;
            _currentTenant = currentTenant;
            _tenantStore = tenantStore;
        }

        public async Task<string> ResolveAsync(string connectionStringName = null)
        {
            connectionStringName ??= "Default";
            if (_currentTenant.Id.HasValue)
            {
                var tenant = await _tenantStore.FindAsync(_currentTenant.Id.Value);
                if (tenant?.ConnectionStrings?.TryGetValue(connectionStringName, out var tenantString) == true)
                {
                    return tenantString;
                }
            }

            return _configuration.GetConnectionString(connectionStringName) ?? _configuration.GetConnectionString("Default");
        }
    }

    public interface IDataFilter
    {
    }

    public class DataSeedContext
    {
        public Guid? TenantId { get; set; }
    }

    public interface IDataSeedContributor
    {
        Task SeedAsync(DataSeedContext context);
    }

    public interface IDataSeeder
    {
        Task SeedAsync();
    }

    /// <summary>
    /// Runs every registered <see cref="IDataSeedContributor"/> inside one transactional unit of work.
    /// </summary>
    public class DataSeeder : IDataSeeder, ITransientDependency
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly ICurrentTenant _currentTenant;

        public DataSeeder(IUnitOfWorkManager unitOfWorkManager, ICurrentTenant currentTenant)
        {
            _unitOfWorkManager = unitOfWorkManager;
            _currentTenant = currentTenant;
        }

        public async Task SeedAsync()
        {
            using var uow = _unitOfWorkManager.Begin(new AbpUnitOfWorkOptions { IsTransactional = true });
            var context = new DataSeedContext { TenantId = _currentTenant.Id };
            foreach (var contributor in uow.ServiceProvider.GetServices<IDataSeedContributor>())
            {
                await contributor.SeedAsync(context);
            }

            await uow.CompleteAsync();
        }
    }

    public static class AbpCommonDbProperties
    {
        public static string DbTablePrefix { get; set; } = "";
    }
}
