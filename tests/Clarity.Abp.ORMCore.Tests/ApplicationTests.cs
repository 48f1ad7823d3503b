/*
 * Starts a fresh test application in every test, with configuration overrides and service
 * replacements, and checks the ORM through it. The tests cover code-first creation and seeding at
 * start, one context per unit of work and tenant, commit and rollback, backup, per-tenant
 * databases and table prefixes, the order of lifecycle hooks, and the audit and concurrency fields
 * filled on save. Results are read back either through repositories inside a unit of work or
 * straight from the SQLite files with Scalar.
 */
using System.Data;
using System.Data.Common;
using Clarity.Abp.ORMCore.Data;
using Clarity.Abp.ORMCore.Repositories;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Clarity.Abp.ORMCore.Tests;

/// <summary>Jobs 1, 2, 11, 12, 14, 17 and 18: start-up, units of work, tenancy and saving.</summary>
public class ApplicationTests
{
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>
    /// Reads straight from the SQLite file on a fresh connection with pooling off, so checks bypass
    /// the ORM and the file is not kept open afterwards. SQLite returns COUNT(*) as a 64-bit
    /// integer, hence the cast to long.
    /// </summary>
    private static long Scalar(string file, string sql)
    {
        using var connection = new SqliteConnection($"Data Source={file};Pooling=false");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        return (long)command.ExecuteScalar();
    }

    /// <summary>
    /// Gives 1 when a table of exactly that name exists in the file and 0 when it does not.
    /// </summary>
    private static long Tables(string file, string name) => Scalar(file, $"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = '{name}'");

    /// <summary>
    /// Adds one book named Seed per seeding run; the start test expects exactly one such row.
    /// </summary>
    private class BookSeeder : IDataSeedContributor
    {
        private readonly IEntityRepository<Book, Guid> _books;
        public BookSeeder(IEntityRepository<Book, Guid> books) => _books = books;
        public Task SeedAsync(DataSeedContext context) => _books.InsertAsync(new Book("Seed", 1), None);
    }

    /// <summary>
    /// With code first and seeding on, start-up must create host.db with the three tables, the
    /// seeded row and the name index; with both off, no host.db may exist at all.
    /// </summary>
    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public async Task Start_creates_tables_when_code_first_is_on_then_seeds(bool codeFirst, bool seed)
    {
        await using var app = await TestApp.StartAsync(
            new() { ["DbConnectionOption:EnabledCodeFirst"] = codeFirst.ToString(), ["DbConnectionOption:EnabledDbSeed"] = seed.ToString() },
            s => s.AddTransient<IDataSeedContributor, BookSeeder>());
        var file = Path.Combine(app.Folder, "host.db");

        Assert.Equal(codeFirst, File.Exists(file));
        if (codeFirst)
        {
            Assert.Equal(new[] { 1L, 1L, 1L }, new[] { Tables(file, "Book"), Tables(file, "Sys_Counter"), Tables(file, "OrderLine") });
            Assert.Equal(1, Scalar(file, "SELECT COUNT(*) FROM Book WHERE Name = 'Seed'"));
            Assert.Equal(1, Scalar(file, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'index' AND name = 'IX_Book_Name'"));
        }
    }

    [Fact]
    public async Task Creating_tables_again_keeps_existing_rows()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        // This works because a unit of work is current; without one the provider throws, as the
        // next test shows.
        var context = await app.Get<IDatabaseContextProvider>().GetDbContextAsync<TestDbContext>();
        await uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>().InsertAsync(new Book("A", 1), None);

        // The row inserted just before must survive: CreateDatabaseAsync returns true and the
        // count stays 1, so tables that already exist are neither dropped nor emptied.
        Assert.True(await context.CreateDatabaseAsync());
        Assert.Equal(1, await uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>().CountAsync(None));
    }

    [Fact]
    public async Task Unit_of_work_holds_one_context_and_commits_or_rolls_back_its_transaction()
    {
        await using var app = await TestApp.StartAsync();
        var provider = app.Get<IDatabaseContextProvider>();
        // With no unit of work begun, both the provider and a repository throw AbpException.
        await Assert.ThrowsAsync<AbpException>(() => provider.GetDbContextAsync<TestDbContext>());
        await Assert.ThrowsAsync<AbpException>(() => app.Get<IEntityRepository<Book, Guid>>().CountAsync(None));

        TestDbContext first;
        using (var uow = app.Begin())
        {
            first = await provider.GetDbContextAsync<TestDbContext>();
            // Within one unit of work the same context type gives the same instance.
            Assert.Same(first, await provider.GetDbContextAsync<TestDbContext>());
            var host = await provider.GetDbContextAsync<HostDbContext>();
            using (app.Get<ICurrentTenant>().Change(Guid.NewGuid(), "t2"))
            {
                // Changing the tenant yields a different TestDbContext but the same HostDbContext,
                // so only TestDbContext depends on the current tenant.
                Assert.NotSame(first, await provider.GetDbContextAsync<TestDbContext>());
                Assert.Same(host, await provider.GetDbContextAsync<HostDbContext>());
            }
        }

        using (var uow = app.Begin(transactional: true))
        {
            // A new unit of work gets a new context, even for the same type.
            Assert.NotSame(first, await provider.GetDbContextAsync<TestDbContext>());
            await uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>().InsertAsync(new Book("Kept", 1), None);
            await uow.CompleteAsync();
        }

        // This transactional unit of work is disposed without CompleteAsync, so the Lost insert is
        // rolled back and the final check finds only Kept.
        using (var uow = app.Begin(transactional: true))
        {
            await uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>().InsertAsync(new Book("Lost", 1), None);
        }

        using (var uow = app.Begin())
        {
            // Single throws if the rolled-back row had been kept.
            Assert.Equal("Kept", (await uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>().GetListAsync(None)).Single().Name);
        }
    }

    [Fact]
    public async Task Context_transactions_begin_commit_and_roll_back()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var context = await app.Get<IDatabaseContextProvider>().GetDbContextAsync<TestDbContext>();
        var books = uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>();

        // Explicit transactions on the context itself: the first is rolled back, and the second,
        // begun with Serializable isolation, is committed, so only Kept remains.
        await context.BeginAsync();
        await books.InsertAsync(new Book("Lost", 1), None);
        await context.RollbackAsync();
        await context.BeginAsync(IsolationLevel.Serializable);
        await books.InsertAsync(new Book("Kept", 1), None);
        await context.CommitAsync();

        Assert.Equal("Kept", (await books.GetListAsync(None)).Single().Name);
    }

    [Fact]
    public async Task Backup_writes_a_copy_with_the_same_rows()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var context = await app.Get<IDatabaseContextProvider>().GetDbContextAsync<TestDbContext>();
        await uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>().InsertListAsync(new[] { new Book("A", 1), new Book("B", 2) }, None);

        // BackupDataBaseAsync takes a folder and a file name, returns true and writes a copy in
        // which the raw count finds both rows.
        Assert.True(await context.BackupDataBaseAsync(Path.Combine(app.Folder, "backup"), "copy.db"));
        Assert.Equal(2, Scalar(Path.Combine(app.Folder, "backup", "copy.db"), "SELECT COUNT(*) FROM Book"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Tenant_works_in_its_own_database_only_with_saas_multi_tenancy_on(bool saas)
    {
        var tenantId = Guid.NewGuid();
        await using var app = await TestApp.StartAsync(new()
        {
            ["DbConnectionOption:EnabledSaasMultiTenancy"] = saas.ToString(),
            ["Tenants:0:Id"] = tenantId.ToString(),
            ["Tenants:0:Name"] = "t1",
            ["Tenants:0:ConnectionStrings:Default"] = $"Data Source={Path.Combine(Path.GetTempPath(), "ormcore-tests", tenantId + ".db")}",
        });
        // The tenant's file lies outside the app folder, so the finally block deletes it.
        var tenantFile = Path.Combine(Path.GetTempPath(), "ormcore-tests", tenantId + ".db");
        var hostFile = Path.Combine(app.Folder, "host.db");
        try
        {
            // Inside tenant t1, the keyed repository writes Tenant into t1_Book, while the
            // repository with one type argument writes Host into the host's Book table.
            using (app.Get<ICurrentTenant>().Change(tenantId, "t1"))
            using (var uow = app.Begin())
            {
                await (await app.Get<IDatabaseContextProvider>().GetDbContextAsync<TestDbContext>()).CreateDatabaseAsync();
                await uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>().InsertAsync(new Book("Tenant", 1), None);
                await uow.ServiceProvider.GetRequiredService<IEntityRepository<Book>>().InsertAsync(new Book("Host", 1), None);
            }

            // The t1_ prefix appears in both cases; the saas flag only decides whether that table
            // lives in the tenant's file or in host.db.
            Assert.Equal(1, Scalar(saas ? tenantFile : hostFile, "SELECT COUNT(*) FROM t1_Book WHERE Name = 'Tenant'"));
            Assert.Equal(1, Scalar(hostFile, "SELECT COUNT(*) FROM Book WHERE Name = 'Host'"));
            // The tenant's file is created only when SaaS multi-tenancy is on.
            Assert.Equal(saas, File.Exists(tenantFile));
        }
        finally
        {
            // Pooled connections keep the file open; clearing them lets Delete remove it.
            SqliteConnection.ClearAllPools();
            File.Delete(tenantFile);
        }
    }

    /// <summary>
    /// Logs each hook call with its ExecutionOrder; SQL entries keep only the first word of the
    /// statement and whether any parameters were passed.
    /// </summary>
    private class Recorder : IDbContextApplicationLifecycles
    {
        private readonly List<string> _log;
        public Recorder(int order, List<string> log) { ExecutionOrder = order; _log = log; }
        public int ExecutionOrder { get; }
        public void OnClientConfig(DbConnectionOption sqlClient) => _log.Add($"{ExecutionOrder} config {sqlClient.EnabledCodeFirst}");
        /// <summary>
        /// On insert there is no old value, so that part is empty and the entry reads with two
        /// spaces, as in "1 saving  1".
        /// </summary>
        public void DataExecuting(object oldValue, object entityInfo) => _log.Add($"{ExecutionOrder} saving {(oldValue as Book)?.Pages} {((Book)entityInfo).Pages}");
        public void DataExecuted(object oldValue, object entityInfo) => _log.Add($"{ExecutionOrder} saved {(oldValue as Book)?.Pages} {((Book)entityInfo).Pages}");
        public void OnLogExecuting(string sql, DbParameter[] parameters) => _log.Add($"{ExecutionOrder} sql {sql.Split(' ')[0].Trim()} {parameters.Length > 0}");
        public void OnLogExecuted(string sql, DbParameter[] parameters) => _log.Add($"{ExecutionOrder} done {sql.Split(' ')[0].Trim()} {parameters.Length > 0}");
    }

    [Fact]
    public async Task Lifecycles_are_called_in_order_around_configuration_sql_and_saved_entities()
    {
        var log = new List<string>();
        // Registered as 2 then 1, yet every expected log lists 1 before 2, so hooks run by
        // ExecutionOrder and not by registration order.
        await using var app = await TestApp.StartAsync(replace: s => s
            .AddSingleton<IDbContextApplicationLifecycles>(new Recorder(2, log))
            .AddSingleton<IDbContextApplicationLifecycles>(new Recorder(1, log)));
        // OnClientConfig runs at start-up, with EnabledCodeFirst true when no override is given.
        Assert.Equal(new[] { "1 config True", "2 config True" }, log.Take(2));
        log.Clear();
        using var uow = app.Begin();
        var books = uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>();
        var book = new Book("A", 1);
        await books.InsertAsync(book, None);
        // Creating the unit of work's first context calls the config hooks again. Then, per saved
        // entity: DataExecuting, SQL executing, SQL executed, DataExecuted, each across all hooks
        // in order.
        Assert.Equal(new[] { "1 config True", "2 config True", "1 saving  1", "2 saving  1", "1 sql INSERT True", "2 sql INSERT True", "1 done INSERT True", "2 done INSERT True", "1 saved  1", "2 saved  1" }, log);
        log.Clear();
        book.Pages = 2;
        await books.UpdateAsync(book, None);

        // The update logs old Pages 1 and new 2; entries containing SELECT are filtered out so
        // that reads around the update do not break the comparison.
        Assert.Equal(new[] { "1 saving 1 2", "2 saving 1 2", "1 sql UPDATE True", "2 sql UPDATE True", "1 done UPDATE True", "2 done UPDATE True", "1 saved 1 2", "2 saved 1 2" },
            log.Where(x => !x.Contains("SELECT")));
    }

    /// <summary>
    /// A fixed id, so the audit columns can be checked against a known user.
    /// </summary>
    private class FixedUser : ICurrentUser
    {
        public static readonly Guid UserId = Guid.NewGuid();
        public Guid? Id => UserId;
    }

    [Fact]
    public async Task Saving_fills_audit_columns_renews_the_stamp_and_keeps_extra_properties()
    {
        await using var app = await TestApp.StartAsync(replace: s => s.AddTransient<ICurrentUser, FixedUser>());
        using var uow = app.Begin();
        var books = uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>();
        var book = new Book("A", 1);
        book.ExtraProperties["Color"] = "red";
        book.ExtraProperties["Count"] = 3L;
        var stamp = book.ConcurrencyStamp;
        await books.InsertAsync(book, None);

        // Insert sets the creator and creation time, leaves the modifier null, keeps the extra
        // properties with their types (3L reads back as a long) and replaces the stamp set in the
        // constructor.
        var read = await books.GetAsync(book.Id);
        Assert.Equal((FixedUser.UserId, (Guid?)null), (read.CreatorId.Value, read.LastModifierId));
        // CreationTime is compared to local time and must fall within the last minute.
        Assert.InRange(read.CreationTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
        Assert.Equal(new object[] { "red", 3L }, new[] { read.ExtraProperties["Color"], read.ExtraProperties["Count"] });
        Assert.NotEqual(stamp, read.ConcurrencyStamp);

        // stale is read before the update, so it keeps the stamp that the update replaces.
        var stale = await books.GetAsync(book.Id);
        read.Pages = 2;
        await books.UpdateAsync(read, None);
        var updated = await books.GetAsync(book.Id);
        // Update sets the modifier and modification time, leaves CreationTime unchanged, writes a
        // new stamp and copies it back onto read.
        Assert.Equal((FixedUser.UserId, read.CreationTime), (updated.LastModifierId.Value, updated.CreationTime));
        Assert.NotNull(updated.LastModificationTime);
        Assert.Equal(read.ConcurrencyStamp, updated.ConcurrencyStamp);
        Assert.NotEqual(stale.ConcurrencyStamp, updated.ConcurrencyStamp);

        stale.Pages = 3;
        // Saving stale with its old stamp fails with a concurrency exception and leaves Pages at
        // 2.
        await Assert.ThrowsAsync<DbUpdateConcurrencyException>(() => books.UpdateAsync(stale, None));
        Assert.Equal(2, (await books.GetAsync(book.Id)).Pages);
    }
}
