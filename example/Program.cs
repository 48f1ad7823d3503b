/*
 * Sets up a small ABP application over a SQLite file and runs a book repository inside one
 * transactional unit of work, printing each result. It inserts three books, reads them ordered and
 * paged, updates one by expression, deletes one by key and lists the rest. BookModule registers
 * the context and binds the repository interface, and Book maps its own table. The in-memory
 * configuration replaces the default one before initialization, so the connection string and
 * code-first switch are in place when the modules start.
 */
using Clarity.Abp.ORMCore;
using Clarity.Abp.ORMCore.Repositories;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

// A SQLite file that each run starts afresh; code first creates its table when the application starts.
var file = Path.Combine(AppContext.BaseDirectory, "books.db");
// File.Delete does nothing when the file is missing, so the first run needs no check before it.
File.Delete(file);
var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
{
    ["Abp:Telemetry:IsEnabled"] = "false",
    ["ConnectionStrings:Default"] = $"Data Source={file}",
    ["DbConnectionOption:EnabledCodeFirst"] = "true",
}).Build();

// ReplaceConfiguration puts the in-memory configuration in place of the default one, so modules
// read these keys when they configure and initialize.
using var app = await AbpApplicationFactory.CreateAsync<BookModule>(options => options.Services.ReplaceConfiguration(configuration));
await app.InitializeAsync();

using (var uow = app.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin(new AbpUnitOfWorkOptions { IsTransactional = true }))
{
    // The repository comes from the unit of work's own service provider, so its work falls inside
    // this unit of work.
    var books = uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>();

    var dune = new Book { Title = "Dune", Year = 1965 };
    Console.WriteLine($"Inserted: {await books.InsertListAsync(new[] { dune, new Book { Title = "Neuromancer", Year = 1984 }, new Book { Title = "Solaris", Year = 1961 } })}");
    Console.WriteLine($"By year: {string.Join(", ", (await books.GetListAsync(x => x.Year, false)).Select(x => $"{x.Title} ({x.Year})"))}");

    var page = await books.GetPageListAsync(x => true, 1, 2, x => x.Title, false);
    Console.WriteLine($"Page {page.PageIndex} by title ({page.TotalCount} books in all): {string.Join(", ", page.Items.Select(x => x.Title))}");

    // Only Year is named in the member-init and is computed from each matching row, so Solaris,
    // inserted with 1961, gets 1962 and keeps its Title.
    Console.WriteLine($"Updated: {await books.UpdateAsync(x => new Book { Year = x.Year + 1 }, x => x.Title == "Solaris")}");
    Console.WriteLine($"Deleted: {await books.DeleteByIdAsync(dune.Id)}");
    Console.WriteLine($"Left: {string.Join(", ", (await books.GetListAsync("Title")).Select(x => $"{x.Title} ({x.Year})"))}");

    // If this call is skipped, the transactional unit of work ends uncommitted when it is
    // disposed.
    await uow.CompleteAsync();
}

await app.ShutdownAsync();

/// <summary>
/// The entity configures its own table through the library's configuration base class.
/// </summary>
public class Book : DbAggregateRootConfiguration<Book, Guid>
{
    public string Title { get; set; }

    public int Year { get; set; }

    public override void OnModelCreating(EntityTypeBuilder<Book> builder, ICurrentTenant currentTenant)
    {
        builder.Property(x => x.Title).HasMaxLength(128);
    }
}

public class BookDbContext : ClarityDbContext
{
    public BookDbContext(IAbpLazyServiceProvider lazyServiceProvider) : base(lazyServiceProvider)
    {
    }
}

[DependsOn(typeof(AbpOrmAbstractionsModule))]
public class BookModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddTransient<BookDbContext>();
        context.Services.AddTransient<IDatabaseContext>(sp => sp.GetRequiredService<BookDbContext>());
        context.Services.AddTransient<IEntityRepository<Book, Guid>, EntityRepositoryBase<BookDbContext, Book, Guid>>();
    }
}
