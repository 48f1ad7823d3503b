/*
 * These tests build an EF Core model for TestDbContext on SQLite conventions and check how
 * discovered entities are mapped: table names, comments, concurrency stamp, soft-delete filter,
 * value converter and index. They also call the static naming helpers directly for prefixes,
 * tenant names, underscore conversion and index names. The underscore switch is static, so the
 * test that turns it on sets it back in a finally block.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Volo.Abp.MultiTenancy;

namespace Clarity.Abp.ORMCore.Tests;

/// <summary>Job 13: mapping and names.</summary>
public class MappingTests
{
    /// <summary>
    /// Calls OnModelCreating on a new ModelBuilder each time, so the model reflects the current
    /// tenant and the static naming switches at the moment of the call.
    /// </summary>
    private static IMutableModel BuildModel(TestApp app)
    {
        var modelBuilder = new ModelBuilder(SqliteConventionSetBuilder.Build());
        app.Get<TestDbContext>().OnModelCreating(modelBuilder);
        return modelBuilder.Model;
    }

    [Fact]
    public async Task Started_application_maps_every_discovered_entity_by_convention()
    {
        await using var app = await TestApp.StartAsync();
        var model = BuildModel(app);

        var book = model.FindEntityType(typeof(Book));
        var counter = model.FindEntityType(typeof(Counter));
        // Book has no table attribute and keeps its class name, while Counter takes the name and
        // comment from its DataTableName attribute.
        Assert.Equal("Book", book.GetTableName());
        Assert.Equal("Sys_Counter", counter.GetTableName());
        Assert.Equal("计数表", counter.GetComment());
        Assert.Equal("OrderLine", model.FindEntityType(typeof(OrderLine)).GetTableName());
        Assert.Equal("CreationTime", book.FindProperty("CreationTime").GetColumnName());

        var stamp = book.FindProperty("ConcurrencyStamp");
        Assert.True(stamp.IsConcurrencyToken);
        Assert.Equal(DbContextHelper.ConcurrencyStampMaxLength, stamp.GetMaxLength());
        // Book implements ISoftDelete and gets exactly one query filter; Counter does not
        // implement it and gets none.
        Assert.Single(book.GetDeclaredQueryFilters());
        Assert.Empty(counter.GetDeclaredQueryFilters());
        Assert.NotNull(book.FindProperty("ExtraProperties").GetValueConverter());
        Assert.Contains(book.GetIndexes(), i => i.Properties.Single().Name == "Name");
    }

    [Fact]
    public async Task Table_names_carry_the_prefix_and_a_named_tenant_but_not_the_default_tenant()
    {
        await using var app = await TestApp.StartAsync();
        var tenant = app.Get<ICurrentTenant>();

        // With no tenant set, the name is the prefix followed by the entity name.
        Assert.Equal("App_Book", DbContextHelper.GetEntityTypeTableName<Book>("App_", tenant));
        using (tenant.Change(Guid.NewGuid(), "t1"))
        {
            // A named tenant puts its name and an underscore in front. The model built inside this
            // scope shows the same tenant part on the unprefixed table name.
            Assert.Equal("t1_App_Book", DbContextHelper.GetEntityTypeTableName<Book>("App_", tenant));
            Assert.Equal("t1_Book", BuildModel(app).FindEntityType(typeof(Book)).GetTableName());
        }
        using (tenant.Change(ClarityAbpORMCoreConsts.DefaultTenantId, "host"))
        {
            // The default tenant id counts as no tenant, so no tenant part is added.
            Assert.Equal("App_Book", DbContextHelper.GetEntityTypeTableName<Book>("App_", tenant));
        }
        using (tenant.Change(Guid.NewGuid(), " "))
        {
            // A tenant name made only of whitespace adds nothing, and an empty prefix leaves only
            // the entity name.
            Assert.Equal("Book", DbContextHelper.GetEntityTypeTableName<Book>("", tenant));
        }
    }

    [Fact]
    public async Task Underscore_naming_converts_names_that_hold_no_underscore()
    {
        await using var app = await TestApp.StartAsync();
        // The switch is static and is set back in finally, so the other tests still see the normal
        // names.
        DbContextHelper.EnableUnderLine = true;
        try
        {
            var model = BuildModel(app);
            var book = model.FindEntityType(typeof(Book));
            Assert.Equal("book", book.GetTableName());
            Assert.Equal("creation_time", book.FindProperty("CreationTime").GetColumnName());
            // Counter's attribute name already holds an underscore and is left as it is.
            Assert.Equal("Sys_Counter", model.FindEntityType(typeof(Counter)).GetTableName());
            Assert.Equal("PageCount", DbContextHelper.GetColumnName("PageCount", true));
            Assert.Equal("Page_Count", DbContextHelper.GetColumnName("Page_Count", false));
        }
        finally
        {
            DbContextHelper.EnableUnderLine = false;
        }

        // With true, the result is upper case: OrderItem becomes ORDER_ITEM.
        Assert.Equal("ORDER_ITEM", DbContextHelper.ToUnderLine("OrderItem", true));
        Assert.Equal("CreationTime", DbContextHelper.GetColumnName("CreationTime", false));
    }

    [Fact]
    public async Task Index_names_are_hashed_when_longer_than_32_characters()
    {
        await using var app = await TestApp.StartAsync();
        var index = BuildModel(app).FindEntityType(typeof(Book)).GetIndexes().Single(i => i.Properties.Single().Name == "Name");

        // IX_Book_Name has 12 characters and is kept. With the longer table name the plain form
        // would be IX_AVeryLongTableNameForTheIndex_Name, 37 characters, so it is replaced by IX_
        // and 32 hex digits.
        Assert.Equal("IX_Book_Name", DbContextHelper.GetIndexName("Book", index));
        var hashed = DbContextHelper.GetIndexName("AVeryLongTableNameForTheIndex", index);
        Assert.Matches("^IX_[0-9A-F]{32}$", hashed);
        // Calling it again with the same input gives the same hash, so the index name is stable
        // from one model build to the next.
        Assert.Equal(hashed, DbContextHelper.GetIndexName("AVeryLongTableNameForTheIndex", index));
    }

    [Fact]
    public async Task Entities_and_configurations_are_discovered()
    {
        await using var app = await TestApp.StartAsync();

        // Only Book and Counter are reported, in this order, although the configuration scan below
        // also finds OrderLine, which has no DbSet on TestDbContext.
        Assert.Equal(new[] { typeof(Book), typeof(Counter) }, DbContextHelper.GetEntityTypes(typeof(TestDbContext)));
        var configurations = app.Services.GetDbContextEntityConfigurationTypes();
        Assert.Contains(typeof(Book), configurations);
        Assert.Contains(typeof(OrderLine), configurations);
        // The generic base configuration classes that the entities derive from are left out of the
        // scan.
        Assert.DoesNotContain(configurations, t => t.IsAbstract || t.IsGenericType);
    }
}
