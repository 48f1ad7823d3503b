/*
 * The test model has three entities built on the configuration base classes and attributes, two
 * contexts, and a module that registers them and their repositories. TestApp starts that module on
 * an external service provider, with configuration pointing at a SQLite file in a new temporary
 * folder. It tears down in order: application shutdown, provider disposal, release of pooled
 * SQLite connections, then deletion of the folder. Tests run one at a time across the assembly,
 * which keeps static switches such as EnableUnderLine from affecting tests that would otherwise
 * run at the same time.
 */
using Clarity.Abp.ORMCore;
using Clarity.Abp.ORMCore.Attributes;
using Clarity.Abp.ORMCore.Repositories;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Clarity.Abp.ORMCore.Tests;

/// <summary>
/// Book has a Guid key, audit fields and soft delete. The parameterless constructor serves EF and
/// the object initializers used in expression updates, and the other constructor assigns a new key.
/// </summary>
public class Book : DbAuditedAggregateRootConfiguration<Book, Guid>, ISoftDelete
{
    public string Name { get; set; }
    public int Pages { get; set; }
    public double Price { get; set; }
    public bool IsDeleted { get; set; }

    public Book() { }
    public Book(string name, int pages, double price = 0) : base(Guid.NewGuid()) { Name = name; Pages = pages; Price = price; }

    public override void OnModelCreating(EntityTypeBuilder<Book> builder, ICurrentTenant currentTenant)
    {
        builder.HasIndex(x => x.Name);
    }
}

/// <summary>
/// Counter gets its table name and comment from the attribute and forbids whole-entity updates; its
/// int key is generated by the database.
/// </summary>
[DataTableName("Sys_Counter", "计数表", IsDisabledUpdateAll = true)]
public class Counter : DbBasicAggregateRootConfiguration<Counter, int>
{
    public int Value { get; set; }

    public override void OnModelCreating(EntityTypeBuilder<Counter> builder, ICurrentTenant currentTenant) { }
}

/// <summary>
/// OrderLine has no DbSet on TestDbContext but is still mapped through discovery, and its attribute
/// forbids deletion.
/// </summary>
[DataTableName("OrderLine", IsDisabledDelete = true)]
public class OrderLine : DbAggregateRootConfiguration<OrderLine, long>
{
    public string ProductCode { get; set; }

    public override void OnModelCreating(EntityTypeBuilder<OrderLine> builder, ICurrentTenant currentTenant) { }
}

public class TestDbContext : ClarityDbContext
{
    public DbSet<Book> Books { get; set; }
    public DbSet<Counter> Counters { get; set; }
    public TestDbContext(IAbpLazyServiceProvider lazyServiceProvider) : base(lazyServiceProvider) { }
}

/// <summary>
/// HostDbContext is marked IgnoreMultiTenancy; the key-less Book repository below runs on it.
/// </summary>
[IgnoreMultiTenancy]
public class HostDbContext : ClarityDbContext
{
    public HostDbContext(IAbpLazyServiceProvider lazyServiceProvider) : base(lazyServiceProvider) { }
}

[DependsOn(typeof(AbpOrmAbstractionsModule))]
public class TestModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddTransient<TestDbContext>();
        // The factory returns the same service as TestDbContext, so both registrations resolve the
        // same context type, with a new instance each time because both are transient.
        context.Services.AddTransient<IDatabaseContext>(sp => sp.GetRequiredService<TestDbContext>());
        context.Services.AddTransient<HostDbContext>();
        context.Services.AddTransient<IEntityRepository<Book, Guid>, EntityRepositoryBase<TestDbContext, Book, Guid>>();
        context.Services.AddTransient<IEntityRepository<Counter, int>, EntityRepositoryBase<TestDbContext, Counter, int>>();
        context.Services.AddTransient<IEntityRepository<OrderLine, long>, EntityRepositoryBase<TestDbContext, OrderLine, long>>();
        // This Book repository has no key type parameter and runs on HostDbContext.
        context.Services.AddTransient<IEntityRepository<Book>, EntityRepositoryBase<HostDbContext, Book>>();
    }
}

/// <summary>
/// Starts the test module as an application does, on SQLite files in a folder of its own.
/// </summary>
public sealed class TestApp : IAsyncDisposable
{
    private readonly IAbpApplicationWithExternalServiceProvider _app;
    private readonly ServiceProvider _provider;

    public string Folder { get; }
    public IServiceProvider Services => _provider;

    private TestApp(string folder, IAbpApplicationWithExternalServiceProvider app, ServiceProvider provider)
    {
        Folder = folder;
        _app = app;
        _provider = provider;
    }

    public static async Task<TestApp> StartAsync(Dictionary<string, string> settings = null, Action<IServiceCollection> replace = null)
    {
        // A random folder name gives each app its own database file, so tests do not share rows.
        var folder = Path.Combine(Path.GetTempPath(), "ormcore-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var values = new Dictionary<string, string>
        {
            ["Abp:Telemetry:IsEnabled"] = "false",
            ["ConnectionStrings:Default"] = $"Data Source={Path.Combine(folder, "host.db")}",
            ["DbConnectionOption:EnabledCodeFirst"] = "true",
        };
        // Caller settings are applied after the defaults and replace them on equal keys.
        foreach (var item in settings ?? new())
        {
            values[item.Key] = item.Value;
        }

        var services = new ServiceCollection();
        // The configuration is replaced before AddApplicationAsync, so the modules read these
        // values while they configure services.
        services.ReplaceConfiguration(new ConfigurationBuilder().AddInMemoryCollection(values).Build());
        var app = await services.AddApplicationAsync<TestModule>();
        // replace runs after the module registrations, so a service it adds is the one
        // GetRequiredService resolves.
        replace?.Invoke(services);
        var provider = services.BuildServiceProvider();
        await app.InitializeAsync(provider);
        return new TestApp(folder, app, provider);
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    public IUnitOfWork Begin(bool transactional = false) =>
        Get<IUnitOfWorkManager>().Begin(new AbpUnitOfWorkOptions { IsTransactional = transactional });

    public async ValueTask DisposeAsync()
    {
        await _app.ShutdownAsync();
        _app.Dispose();
        await _provider.DisposeAsync();
        // Pooled SQLite connections keep the database file open, so the pools are cleared before
        // the folder is deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, true);
    }
}
