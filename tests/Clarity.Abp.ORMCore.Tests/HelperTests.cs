/*
 * These tests check four helpers: predicate chaining on expression trees, the text of the
 * connection-config cache key, how the async-local current-context accessor flows between tasks,
 * and the value of the clock helper.
 */
using System.Linq.Expressions;

namespace Clarity.Abp.ORMCore.Tests;

/// <summary>Job 15: predicates; job 19: small helpers.</summary>
public class HelperTests
{
    [Fact]
    public void Predicates_combine_only_when_their_condition_holds()
    {
        // Starting from an always-true predicate, the clause passed with false is left out, so
        // over 1..6 only the numbers that are even and greater than 2 remain: 4 and 6.
        var and = ExpressionHelper.True<int>().AndWith(x => x % 2 == 0).AndWith(false, x => x > 100).AndWith(true, x => x > 2).Compile();
        Assert.Equal(new[] { 4, 6 }, Enumerable.Range(1, 6).Where(and));

        // Starting from an always-false predicate, only the clauses added unconditionally or with
        // true join the OR, so x == 3 never counts and the result is 1 and 2.
        var or = ExpressionHelper.False<int>().OrWith(x => x == 1).OrWith(true, x => x == 2).OrWith(false, x => x == 3).Compile();
        Assert.Equal(new[] { 1, 2 }, Enumerable.Range(1, 6).Where(or));

        // The compiled False predicate matches nothing, so no element of 1..3 satisfies it.
        Assert.DoesNotContain(Enumerable.Range(1, 3), new Predicate<int>(ExpressionHelper.False<int>().Compile()));
    }

    [Fact]
    public void Cache_key_uses_the_default_tenant_when_none_is_given()
    {
        Assert.Equal("I:00000000-0000-0000-0000-000000000000|T:Clarity.Abp.ORMCore.Tests.TestDbContext|S:x",
            ConnectionConfigCache.GetCacheKey(null, typeof(TestDbContext), "x"));
        var tenant = Guid.NewGuid();
        Assert.Equal($"I:{tenant}|T:Clarity.Abp.ORMCore.Tests.TestDbContext|S:y", ConnectionConfigCache.GetCacheKey(tenant, typeof(TestDbContext), "y"));
    }

    [Fact]
    public async Task Accessor_value_flows_into_child_flows_but_not_back()
    {
        var parent = new TestDbContext(null);
        var child = new TestDbContext(null);
        AsyncLocalDbContextAccessor.Instance.Current = parent;

        // Task.Run copies the execution context, so the child sees the parent's value; the child's
        // assignment stays in that copy and does not replace the parent's value after the await.
        await Task.Run(() =>
        {
            Assert.Same(parent, AsyncLocalDbContextAccessor.Instance.Current);
            AsyncLocalDbContextAccessor.Instance.Current = child;
        });

        Assert.Same(parent, AsyncLocalDbContextAccessor.Instance.Current);
        // Cleared so that code running later in this flow does not pick up this test's context.
        AsyncLocalDbContextAccessor.Instance.Current = null;
    }

    [Fact]
    public void Now_is_china_standard_time()
    {
        // The five-second window on each side absorbs the time between the two clock reads.
        var expected = DateTime.UtcNow.AddHours(8);
        Assert.InRange(DbContextHelper.Now, expected.AddSeconds(-5), expected.AddSeconds(5));
    }
}
