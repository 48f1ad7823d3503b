/*
 * These tests drive EntityRepositoryBase through IEntityRepository inside a non-transactional unit
 * of work, with a new app and new SQLite files for each test. They cover inserts, single reads,
 * the ordering and limit overloads, paging, aggregates, updates, deletes and bulk calls. The five
 * seeded books are chosen so that each filter and ordering yields a distinct string of names.
 * Counter and OrderLine check the attribute switches that block whole-entity updates and deletes.
 */
using System.Linq.Expressions;
using Clarity.Abp.ORMCore.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;

namespace Clarity.Abp.ORMCore.Tests;

/// <summary>Jobs 3 to 10 and 16, through EntityRepositoryBase inside a unit of work.</summary>
public class RepositoryTests
{
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>
    /// Joins the names into one string, so a whole ordering is checked in one assertion, for
    /// example "DCBAE".
    /// </summary>
    private static string Names(IEnumerable<Book> books) => string.Concat(books.Select(b => b.Name));

    /// <summary>
    /// The repository is resolved from the unit of work's own provider, so it works on that unit of
    /// work's context.
    /// </summary>
    private static async Task<IEntityRepository<Book, Guid>> BooksAsync(Volo.Abp.Uow.IUnitOfWork uow, bool seed = true)
    {
        var books = uow.ServiceProvider.GetRequiredService<IEntityRepository<Book, Guid>>();
        if (seed)
        {
            // Pages and prices: C 300/30, A 100/10, E 100/50, B 200/20, D 400/40. A and E tie on
            // pages, so a second sort key decides between them.
            await books.InsertListAsync(new[] { new Book("C", 300, 30), new Book("A", 100, 10), new Book("E", 100, 50), new Book("B", 200, 20), new Book("D", 400, 40) }, None);
        }

        return books;
    }

    [Fact]
    public async Task Insert_calls_save_at_once_and_return_what_they_promise()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var books = await BooksAsync(uow, seed: false);
        var counters = uow.ServiceProvider.GetRequiredService<IEntityRepository<Counter, int>>();

        // These bool-returning overloads save at once, and a later count in the same unit of work
        // sees the rows.
        Assert.True(await books.InsertAsync(new Book("A", 1), None));
        Assert.True(await books.InsertListAsync(new[] { new Book("B", 2), new Book("C", 3) }, None));
        var returned = await books.InsertReturnEntityAsync(new Book("D", 4), None);
        Assert.NotEqual(Guid.Empty, returned.Id);
        await books.InsertAsync(new Book("E", 5), autoSave: true);
        await books.InsertManyAsync(new[] { new Book("F", 6) }, autoSave: true);

        var existing = await books.GetAsync(x => x.Name == "A", None);
        existing.Pages = 10;
        // A already has a key, so it is updated rather than added. The count below is 7, from A to
        // G.
        Assert.True(await books.InsertOrUpdateAsync(existing, None));
        Assert.True(await books.InsertOrUpdateListAsync(new[] { new Book("G", 7) }, None));
        Assert.Equal(7, await books.CountAsync(None));
        Assert.Equal(10, (await books.GetAsync(x => x.Name == "A", None)).Pages);

        // Counter has an int key generated by the database, so the first row gets 1 and the second
        // gets 2, returned as a long.
        Assert.Equal(1, await counters.InsertReturnIdentityAsync(new Counter { Value = 5 }, None));
        Assert.Equal(2L, await counters.InsertReturnBigIdentityAsync(new Counter { Value = 6 }, None));
    }

    [Fact]
    public async Task Single_reads_find_by_key_condition_and_order()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var books = await BooksAsync(uow);
        var b = await books.GetAsync(x => x.Name == "B", None);

        Assert.Equal("B", (await books.FindByIdAsync(b.Id, None)).Name);
        Assert.Equal("B", (await books.GetByIdAsync((object)b.Id, None)).Name);
        Assert.Equal("B", (await books.GetAsync(b.Id)).Name);
        Assert.Equal("B", (await books.FindAsync(b.Id)).Name);
        // Lookups by key return null for an unknown id, while GetAsync by condition or by id
        // throws AbpException on no match.
        Assert.Null(await books.GetByIdAsync(Guid.NewGuid(), None));
        Assert.Null(await books.FindByIdAsync((object)Guid.NewGuid(), None));
        Assert.Null(await books.FindAsync(x => x.Name == "Z", None));
        Assert.Null(await books.FindAsync(Guid.NewGuid()));
        await Assert.ThrowsAsync<AbpException>(() => books.GetAsync(x => x.Name == "Z", None));
        await Assert.ThrowsAsync<AbpException>(() => books.GetAsync(Guid.NewGuid()));

        Expression<Func<Book, bool>> small = x => x.Pages < 300;
        // small matches A (100 pages, price 10), E (100, 50) and B (200, 20). By price descending
        // E comes first, and by Name ascending A comes first.
        Assert.Equal("E", (await books.GetFirstAsync(small, x => x.Price, true, None)).Name);
        Assert.Equal("A", (await books.GetFirstAsync(small, "Name", None)).Name);
        // A and E tie on 100 pages, so "Name desc" picks E. In the dictionaries true means
        // descending, so Pages ascending and Name descending also gives E, and both keys ascending
        // gives A.
        Assert.Equal("E", (await books.GetFirstAsync(small, "Pages, Name desc", None)).Name);
        Assert.Equal("E", (await books.GetFirstAsync(small, new Dictionary<Expression<Func<Book, object>>, bool> { [x => x.Pages] = false, [x => x.Name] = true }, None)).Name);
        Assert.Equal("A", (await books.GetFirstAsync(small, new Dictionary<string, bool> { ["Pages"] = false, ["Name"] = false }, None)).Name);
        Assert.Null(await books.GetFirstAsync(x => x.Pages > 1000, None));

        Assert.True(await books.AnyAsync(None));
        Assert.False(await books.AnyAsync(x => x.Name == "Z", None));
        Assert.True(await books.AllAsync(x => x.Pages >= 100, None));
        Assert.False(await books.AllAsync(x => x.Pages > 100, None));
        // The smallest page count is 100, held by A and E, so "more than 100" fails over all rows
        // but holds once A and E are excluded by the other expression.
        Assert.True(await books.AllAsync(x => x.Pages > 100, x => x.Name != "A" && x.Name != "E", None));
    }

    [Fact]
    public async Task Lists_filter_order_limit_and_skip()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var books = await BooksAsync(uow);
        Expression<Func<Book, bool>> notD = x => x.Name != "D";
        var byExpressions = new Dictionary<Expression<Func<Book, object>>, bool> { [x => x.Pages] = true, [x => x.Name] = false };
        var byNames = new Dictionary<string, bool> { ["Pages"] = true, ["Name"] = false };

        Assert.Equal(5, (await books.GetListAsync(None)).Count);
        Assert.Equal(4, (await books.GetListAsync(notD, None)).Count);
        // false means ascending. Over the expression dictionary, Pages descending and then Name
        // ascending gives D400, C300, B200, A100, E100.
        Assert.Equal("ABCDE", Names(await books.GetListAsync(x => x.Name, false, None)));
        Assert.Equal("DCBAE", Names(await books.GetListAsync(byExpressions, None)));
        Assert.Equal("ECBA", Names(await books.GetListAsync(notD, x => x.Name, true, None)));
        Assert.Equal("CBAE", Names(await books.GetListAsync(notD, byExpressions, None)));
        Assert.Equal("EDCBA", Names(await books.GetListAsync("Name", true, None)));
        Assert.Equal("DCBAE", Names(await books.GetListAsync(byNames, None)));
        Assert.Equal("ABCE", Names(await books.GetListAsync(notD, "Name", false, None)));
        Assert.Equal("CBAE", Names(await books.GetListAsync(notD, byNames, None)));

        // The leading count keeps only the first rows of each ordering: DCBAE gives DC, and the
        // notD form CBAE gives CB.
        Assert.Equal("AB", Names(await books.GetListAsync(2, x => x.Name, false, None)));
        Assert.Equal("DC", Names(await books.GetListAsync(2, byExpressions, None)));
        Assert.Equal("EC", Names(await books.GetListAsync(2, notD, x => x.Name, true, None)));
        Assert.Equal("CB", Names(await books.GetListAsync(2, notD, byExpressions, None)));
        // The sorting text "Name desc" with the flag false still yields E and then D.
        Assert.Equal("ED", Names(await books.GetListAsync(2, "Name desc", false, None)));
        Assert.Equal("DC", Names(await books.GetListAsync(2, byNames, None)));
        Assert.Equal("AB", Names(await books.GetListAsync(2, notD, "Name", false, None)));
        Assert.Equal("CB", Names(await books.GetListAsync(2, notD, byNames, None)));

        // Skip 1 and take 2: ABCDE gives BC, DCBAE gives CB, ECBA gives CB, CBAE gives BA, and
        // EDCBA gives DC.
        Assert.Equal("BC", Names(await books.GetSkipListAsync(1, 2, x => x.Name, false, None)));
        Assert.Equal("CB", Names(await books.GetSkipListAsync(1, 2, byExpressions, None)));
        Assert.Equal("CB", Names(await books.GetSkipListAsync(1, 2, notD, x => x.Name, true, None)));
        Assert.Equal("BA", Names(await books.GetSkipListAsync(1, 2, notD, byExpressions, None)));
        Assert.Equal("DC", Names(await books.GetSkipListAsync(1, 2, "Name", true, None)));
        Assert.Equal("CB", Names(await books.GetSkipListAsync(1, 2, byNames, None)));
        Assert.Equal("BC", Names(await books.GetSkipListAsync(1, 2, notD, "Name", false, None)));
        Assert.Equal("BA", Names(await books.GetSkipListAsync(1, 2, notD, byNames, None)));

        // The ABP-style overloads and WithDetails filter the same five rows.
        Assert.Equal(5, (await books.GetListAsync(includeDetails: false)).Count);
        Assert.Equal("AB", Names((await books.GetQueryableAsync()).OrderBy(x => x.Name).Take(2)));
        Assert.Equal(4, books.WithDetails().Count(x => x.Name != "D"));
        Assert.Equal(4, (await books.GetListAsync(notD, includeDetails: false)).Count);
    }

    [Fact]
    public async Task Pages_count_from_one_in_each_ordering()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var books = await BooksAsync(uow);

        // Pages > 100 leaves C, B and D, which sort by name to B, C, D. Page 2 of size 2 holds
        // only D, and the total is 3.
        var page = await books.GetPageListAsync(x => x.Pages > 100, 2, 2, x => x.Name, false, None);
        Assert.Equal((2, 2, 3L, "D"), (page.PageIndex, page.PageSize, page.TotalCount, Names(page.Items)));
        Assert.Equal(5, (await books.GetPageListAsync(x => true, 1, 10, None)).Items.Count);
        // A null predicate keeps all rows. DCBAE split into pages of 2 puts BA on page 2.
        Assert.Equal("BA", Names((await books.GetPageListAsync(null, 2, 2, new Dictionary<Expression<Func<Book, object>>, bool> { [x => x.Pages] = true, [x => x.Name] = false }, None)).Items));
        Assert.Equal("ED", Names((await books.GetPageListAsync(x => true, 1, 2, "Name", true, None)).Items));
        // By name descending EDCBA, page 3 of size 2 holds only A.
        Assert.Equal("A", Names((await books.GetPageListAsync(x => true, 3, 2, new Dictionary<string, bool> { ["Name"] = true }, None)).Items));

        // Here the first argument is a skip count, not a page number. Pages descending gives D, C,
        // B, then E and A by name descending; skipping 1 and taking 2 leaves CB.
        Assert.Equal("CB", Names(await books.GetPagedListAsync(1, 2, "Pages desc, Name desc")));
        // A null sorting is accepted and all five rows come back.
        Assert.Equal(5, (await books.GetPagedListAsync(0, 10, null)).Count);
    }

    [Fact]
    public async Task Counts_and_math_aggregate_the_matching_rows()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var books = await BooksAsync(uow);

        Assert.Equal(5, await books.CountAsync(None));
        Assert.Equal(2, await books.CountAsync(x => x.Pages == 100, None));
        Assert.Equal(5L, await books.LongCountAsync(None));
        Assert.Equal(3L, await books.LongCountAsync(x => x.Pages > 100, None));
        Assert.Equal(5L, await books.GetCountAsync());
        // Pages > 100 keeps 300 + 200 + 400 = 900. Average price is (30+10+50+20+40)/5 = 30, and
        // average pages is 1100/5 = 220.
        Assert.Equal(900, await books.SumAsync(x => x.Pages, x => x.Pages > 100, None));
        Assert.Equal(30.0, await books.AverageAsync(x => x.Price, null, None));
        Assert.Equal(220, await books.AverageAsync(x => x.Pages, null, None));
        // Below 400 pages the largest count is C's 300. Among B, C and D the smallest name is B.
        Assert.Equal(300, await books.MaxAsync(x => x.Pages, x => x.Pages < 400, None));
        Assert.Equal("B", await books.MinAsync(x => x.Name, x => x.Pages > 100, None));
    }

    [Fact]
    public async Task Updates_write_entities_and_expressions()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var books = await BooksAsync(uow);

        var a = await books.GetAsync(x => x.Name == "A", None);
        a.Pages = 111;
        Assert.True(await books.UpdateAsync(a, None));
        var list = await books.GetListAsync(x => x.Name == "B" || x.Name == "C", None);
        list.ForEach(x => x.Price = 99);
        Assert.True(await books.UpdateListAsync(list, None));
        // A was already set to 111 pages, so only E has 100 pages. E becomes 101 pages with the
        // name "Ex". A condition that matches nothing returns false.
        Assert.True(await books.UpdateAsync(x => new Book { Pages = x.Pages + 1, Name = x.Name + "x" }, x => x.Pages == 100, None));
        Assert.False(await books.UpdateAsync(x => new Book { Pages = 1 }, x => x.Name == "Z", None));
        var d = await books.GetAsync(x => x.Name == "D", None);
        d.Pages = 444;
        // The ABP-style update calls write D as well, checked by the 444 pages read back below.
        await books.UpdateAsync(d, autoSave: true);
        await books.UpdateManyAsync(new[] { d });

        Assert.Equal(111, (await books.GetAsync(a.Id)).Pages);
        Assert.Equal(2, await books.CountAsync(x => x.Price == 99, None));
        Assert.Equal(101, (await books.GetAsync(x => x.Name == "Ex", None)).Pages);
        Assert.Equal(444, (await books.GetAsync(d.Id)).Pages);
    }

    [Fact]
    public async Task Entities_that_disable_whole_updates_take_expression_updates_only()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var counters = uow.ServiceProvider.GetRequiredService<IEntityRepository<Counter, int>>();
        var counter = new Counter { Value = 1 };
        await counters.InsertAsync(counter, None);

        counter.Value = 2;
        // Counter's attribute forbids whole-entity updates, so the entity and bulk updates throw,
        // while the expression update still writes the row.
        await Assert.ThrowsAsync<AbpException>(() => counters.UpdateAsync(counter, None));
        await Assert.ThrowsAsync<AbpException>(() => counters.BulkUpdateAsync(new[] { counter }, None));
        Assert.True(await counters.UpdateAsync(x => new Counter { Value = 3 }, x => x.Id == counter.Id, None));
        Assert.Equal(3, (await counters.GetByIdAsync(counter.Id, None)).Value);
    }

    [Fact]
    public async Task Expression_updates_touch_at_most_a_thousand_rows()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var counters = uow.ServiceProvider.GetRequiredService<IEntityRepository<Counter, int>>();
        // 1001 rows all start with Value 0, so all of them match the update condition.
        await counters.BulkInsertAsync(Enumerable.Range(0, 1001).Select(_ => new Counter()), None);

        Assert.True(await counters.UpdateAsync(x => new Counter { Value = 1 }, x => x.Value == 0, None));
        // Only 1000 of the 1001 matching rows are changed.
        Assert.Equal(1000, await counters.CountAsync(x => x.Value == 1, None));
    }

    [Fact]
    public async Task Deletes_are_logical_for_soft_delete_entities_and_physical_otherwise()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var books = await BooksAsync(uow);
        // Keyed by name so the ids stay at hand after soft deletes hide the rows.
        var all = (await books.GetListAsync(x => x.Name, false, None)).ToDictionary(x => x.Name);
        // This repository is bound to HostDbContext and takes keys as objects.
        var host = uow.ServiceProvider.GetRequiredService<IEntityRepository<Book>>();

        Assert.True(await books.DeleteAsync(all["A"], None));
        Assert.True(await books.DeleteByIdAsync(all["B"].Id, None));
        Assert.True(await books.DeleteByIdsAsync(new[] { all["C"].Id }, None));
        Assert.True(await host.DeleteByIdsAsync(new object[] { all["D"].Id }, None));
        // A to D are soft-deleted, so only E is still visible.
        Assert.Equal("E", Names(await books.GetListAsync(None)));

        // The physical deletes return true for rows that were already soft-deleted.
        Assert.True(await books.DeleteRealByIdsAsync(new[] { all["A"].Id, all["B"].Id }, None));
        Assert.True(await books.DeleteRealByIdAsync(all["C"].Id, None));
        Assert.True(await host.DeleteRealByIdsAsync(new object[] { all["D"].Id }, None));
        Assert.True(await books.DeleteListAsync(new[] { all["E"] }, None));
        // E was soft-deleted by DeleteListAsync, yet DeleteRealAsync still finds it. After that, a
        // condition delete and an unknown id both return false.
        Assert.True(await books.DeleteRealAsync(x => x.Name == "E", None));
        Assert.False(await books.DeleteAsync(x => x.Name == "E", None));
        Assert.False(await books.DeleteByIdAsync(Guid.NewGuid(), None));

        await books.InsertListAsync(new[] { new Book("F", 1), new Book("G", 2), new Book("H", 3), new Book("I", 4) }, None);
        Assert.True(await books.DeleteAsync(x => x.Name == "F", None));
        Assert.True(await books.DeleteRealAsync(await books.GetAsync(x => x.Name == "G", None), None));
        Assert.True(await books.DeleteRealListAsync(new[] { await books.GetAsync(x => x.Name == "H", None) }, None));
        await books.DeleteDirectAsync(x => x.Name == "I" || x.Name == "F", None);
        await books.InsertAsync(new Book("J", 1), None);
        await books.DeleteAsync(await books.GetAsync(x => x.Name == "J", None), autoSave: true);
        await books.DeleteManyAsync(new[] { Guid.NewGuid() });
        // After the direct delete, the ABP-style deletes and the unknown id given to
        // DeleteManyAsync, no visible book is left.
        Assert.False(await books.AnyAsync(None));
    }

    [Fact]
    public async Task Entities_that_disable_delete_refuse_removal()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var lines = uow.ServiceProvider.GetRequiredService<IEntityRepository<OrderLine, long>>();
        var line = new OrderLine { ProductCode = "P1" };
        await lines.InsertAsync(line, None);

        // OrderLine's attribute forbids deletion, so every delete path throws and the row count
        // stays 1.
        await Assert.ThrowsAsync<AbpException>(() => lines.DeleteAsync(line, None));
        await Assert.ThrowsAsync<AbpException>(() => lines.DeleteRealByIdAsync(line.Id, None));
        await Assert.ThrowsAsync<AbpException>(() => lines.DeleteDirectAsync(x => true, None));
        Assert.Equal(1, await lines.CountAsync(None));
    }

    [Fact]
    public async Task Bulk_calls_report_inserted_and_updated_rows()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var books = await BooksAsync(uow, seed: false);

        Assert.Equal(2, await books.BulkInsertAsync(new[] { new Book("A", 1), new Book("B", 2) }, None));
        var existing = await books.GetListAsync(None);
        existing.ForEach(x => x.Pages += 10);
        Assert.Equal(2, await books.BulkUpdateAsync(existing, None));
        existing[0].Pages = 50;
        // The tuple reports that two new books were inserted and one existing book was updated, so
        // the table ends with four rows.
        Assert.Equal((true, 2, 1), await books.BulkInsertOrUpdateAsync(new[] { existing[0], new Book("C", 3), new Book("D", 4) }, None));
        Assert.Equal(4, await books.CountAsync(None));
        Assert.Equal(50, (await books.GetAsync(existing[0].Id)).Pages);
    }

    [Fact]
    public async Task Sorting_strings_become_name_to_descending_dictionaries()
    {
        await using var app = await TestApp.StartAsync();
        using var uow = app.Begin();
        var books = await BooksAsync(uow, seed: false);

        // The text is split on commas and trimmed. DESC, in any case, maps to true, and a missing
        // direction or asc maps to false. A null text gives an empty dictionary.
        Assert.Equal(new Dictionary<string, bool> { ["Name"] = true, ["Pages"] = false, ["Price"] = false },
            books.ConvertSortingToDictionary(" Name DESC, Pages,Price asc "));
        Assert.Empty(books.ConvertSortingToDictionary(null));
    }
}
