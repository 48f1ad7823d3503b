// Stand-in for the ABP package Volo.Abp.MultiTenancy, which no registry here serves.
// Own code written from this project's callers: the current tenant, scoped to the async flow, and a
// tenant store read from the configuration section "Tenants".
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }

        string Name { get; }

        /// <summary>
        /// Makes the given tenant current until the result is disposed.
        /// </summary>
        IDisposable Change(Guid? id, string name = null);
    }

    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        private readonly AsyncLocal<TenantConfiguration> _current = new();

        public Guid? Id => _current.Value?.Id;

        public string Name => _current.Value?.Name;

        public IDisposable Change(Guid? id, string name = null)
        {
            var previous = _current.Value;
            _current.Value = id.HasValue ? new TenantConfiguration { Id = id.Value, Name = name } : null;
            return new DisposeAction(() => _current.Value = previous);
        }
    }

    /// <summary>
    /// A context so marked always uses the host's connection strings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface)]
    public class IgnoreMultiTenancyAttribute : Attribute
    {
    }

    public class ConnectionStrings : Dictionary<string, string>
    {
        public ConnectionStrings() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    public class TenantConfiguration
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public ConnectionStrings ConnectionStrings { get; set; } = new();
    }

    public interface ITenantStore
    {
        Task<TenantConfiguration> FindAsync(Guid id);
    }

    /// <summary>
    /// Tenants listed in the configuration section "Tenants": Id, Name and ConnectionStrings each.
    /// </summary>
    public class ConfigurationTenantStore : ITenantStore, ITransientDependency
    {
        private readonly IConfiguration _configuration;

        public ConfigurationTenantStore(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<TenantConfiguration> FindAsync(Guid id)
        {
            var tenants = _configuration.GetSection("Tenants").Get<List<TenantConfiguration>>();
            return Task.FromResult(tenants?.FirstOrDefault(t => t.Id == id));
        }
    }
}
