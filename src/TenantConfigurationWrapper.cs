/*
 * Builds the connection settings for the current context. It starts with the host's
 * ConnectionStrings section. When Saas multi-tenancy is enabled and a current tenant is found in
 * the tenant store, that tenant's strings, id and name are laid over the host settings. Each call
 * rebuilds the result from configuration and the store.
 */
using Clarity.Abp.ORMCore.Data;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;
using Volo.Abp.MultiTenancy;

namespace Clarity.Abp.ORMCore
{
    /// <summary>
    /// 当前租户的连接配置
    /// </summary>
    public class TenantConfigurationWrapper
    {
        private readonly IConfiguration _configuration;
        private readonly IOptions<DbConnectionOption> _options;
        private readonly ICurrentTenant _currentTenant;
        private readonly ITenantStore _tenantStore;

        public TenantConfigurationWrapper(IConfiguration configuration, IOptions<DbConnectionOption> options, ICurrentTenant currentTenant, ITenantStore tenantStore)
        {
            _configuration = configuration;
            _options = options;
            _currentTenant = currentTenant;
            _tenantStore = tenantStore;
        }

        /// <summary>
        /// The host's connection strings (section ConnectionStrings) when Saas multi-tenancy is off or
        /// no tenant is current; otherwise the tenant store's entry, with the host's strings for the
        /// names the tenant lacks.
        /// </summary>
        public async Task<TenantConfiguration> GetAsync()
        {
            var configuration = new TenantConfiguration();
            // Each direct child of the section becomes an entry keyed by its name; a child that is
            // itself a section contributes a null value.
            foreach (var item in _configuration.GetSection("ConnectionStrings").GetChildren())
            {
                configuration.ConnectionStrings[item.Key] = item.Value;
            }

            // Id and Name stay at their defaults on this return and on the next one.
            if (!_options.Value.EnabledSaasMultiTenancy || !_currentTenant.Id.HasValue)
            {
                return configuration;
            }

            var tenant = await _tenantStore.FindAsync(_currentTenant.Id.Value);
            if (tenant == null)
            {
                return configuration;
            }

            // Tenant entries overwrite host entries of the same name: host Default and Logs plus
            // tenant Default give the tenant's Default and the host's Logs.
            foreach (var item in tenant.ConnectionStrings)
            {
                configuration.ConnectionStrings[item.Key] = item.Value;
            }

            configuration.Id = tenant.Id;
            configuration.Name = tenant.Name;
            return configuration;
        }
    }
}
