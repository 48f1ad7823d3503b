/*
 * Implements a repository over the EF Core context that DatabaseServices owns. Reads run as
 * untracked queries built from an optional filter, an ordering given as a lambda, a dynamic LINQ
 * string or a dictionary, and skip or take. Every write attaches or loads entities, calls
 * SaveAsync once and then clears the change tracker, so each call is saved at once and leaves
 * nothing tracked. The many public overloads funnel into a few private helpers: Where, the Order
 * family, PageAsync, ByIds and the insert, update and delete helpers. Deletes are logical for
 * ISoftDelete entities except in the Real variants, and a DataTableName attribute on the entity
 * can block whole-entity updates or physical deletes.
 */
using Clarity.Abp.ORMCore.Attributes;
using Clarity.Abp.ORMCore.Data;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Domain.Entities;

namespace Clarity.Abp.ORMCore.DbRepositories
{
    /// <summary>
    /// 数据仓储：EF Core 实现，每次写入立即保存
    /// </summary>
    public class DbRepository<TEntity> : IDbRepository<TEntity> where TEntity : class, IEntity, new()
    {
        /// <summary>
        /// 单次表达式更新的最大行数
        /// </summary>
        public const int MaxUpdateRows = 1000;

        /// <summary>
        /// Read once per closed generic type; it is null when TEntity has no DataTableName
        /// attribute, and then neither the update-all check nor the delete check blocks anything.
        /// </summary>
        private static readonly DataTableNameAttribute TableAttribute = typeof(TEntity).GetCustomAttribute<DataTableNameAttribute>();

        private readonly DatabaseServices _services;

        /// <summary>
        /// Internal, so instances come from DatabaseServices.GetDbRepository or from the keyed
        /// subclass.
        /// </summary>
        internal DbRepository(DatabaseServices services)
        {
            _services = services;
        }

        /// <summary>
        /// Read on each use, so the repository always works on whatever context DatabaseServices
        /// holds at that moment.
        /// </summary>
        private DbContext Db => _services.Db;

        /// <summary>
        /// Reads are untracked: returned entities are detached, and edits to them persist only when
        /// passed back to an update method; global query filters still apply.
        /// </summary>
        private IQueryable<TEntity> Query => Db.Set<TEntity>().AsNoTracking();

        /// <summary>
        /// Matches the AsNoTracking reads above.
        /// </summary>
        public bool? IsChangeTrackingEnabled => false;

        #region 查询辅助

        /// <summary>
        /// A null filter means every row.
        /// </summary>
        private IQueryable<TEntity> Where(Expression<Func<TEntity, bool>> whereExpression) => whereExpression == null ? Query : Query.Where(whereExpression);

        private static IQueryable<TEntity> Order(IQueryable<TEntity> query, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc)
        {
            if (orderByExpression == null)
            {
                return query;
            }

            // orderByDesc chooses OrderByDescending for the single key; with no key the query
            // keeps its own order.
            return orderByDesc ? query.OrderByDescending(orderByExpression) : query.OrderBy(orderByExpression);
        }

        private static IQueryable<TEntity> Order(IQueryable<TEntity> query, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary)
        {
            IOrderedQueryable<TEntity> ordered = null;
            foreach (var item in orderByExpressionDictionary ?? new Dictionary<Expression<Func<TEntity, object>>, bool>())
            {
                // The first entry becomes the primary sort and each later one a ThenBy, in the
                // dictionary's enumeration order; a true value means descending.
                ordered = ordered == null
                    ? (item.Value ? query.OrderByDescending(item.Key) : query.OrderBy(item.Key))
                    : (item.Value ? ordered.ThenByDescending(item.Key) : ordered.ThenBy(item.Key));
            }

            // A null or empty dictionary leaves the query unordered.
            return ordered ?? query;
        }

        /// <summary>
        /// Orders by column names, e.g. "Name desc, Age".
        /// </summary>
        private static IQueryable<TEntity> Order(IQueryable<TEntity> query, string orderBySort, bool orderByDesc = false)
        {
            if (string.IsNullOrWhiteSpace(orderBySort))
            {
                return query;
            }

            // The string is parsed by System.Linq.Dynamic.Core; orderByDesc only appends " desc"
            // at the end, so "Name desc, Age" with orderByDesc true becomes "Name desc, Age desc",
            // which flips the last column only.
            return query.OrderBy(orderByDesc ? orderBySort + " desc" : orderBySort);
        }

        private static IQueryable<TEntity> Order(IQueryable<TEntity> query, Dictionary<string, bool> orderBySortDictionary)
        {
            // { Name: true, Age: false } becomes "Name desc, Age asc"; an empty dictionary gives
            // an empty string, which the overload above treats as no ordering.
            return Order(query, string.Join(", ", (orderBySortDictionary ?? new Dictionary<string, bool>()).Select(x => x.Key + (x.Value ? " desc" : " asc"))));
        }

        /// <summary>
        /// TotalCount counts every row of the filtered query and the page is cut after ordering:
        /// page 3 with size 10 skips 20 rows and takes up to 10. The count and the page run as two
        /// separate queries.
        /// </summary>
        private static async Task<PageListModel<TEntity>> PageAsync(IQueryable<TEntity> query, Func<IQueryable<TEntity>, IQueryable<TEntity>> order, int pageIndex, int pageSize, CancellationToken cancellationToken)
        {
            return new PageListModel<TEntity>
            {
                PageIndex = pageIndex,
                PageSize = pageSize,
                TotalCount = await query.LongCountAsync(cancellationToken),
                Items = await order(query).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToListAsync(cancellationToken),
            };
        }

        /// <summary>
        /// Rows whose single-column key is one of the given ids; the ids go to SQL as a parameter.
        /// </summary>
        private Expression<Func<TEntity, bool>> ByIds(IEnumerable<object> ids)
        {
            // Single throws when the primary key has more than one column, so id lookups work only
            // for single-column keys.
            var key = Db.Model.FindEntityType(typeof(TEntity)).FindPrimaryKey().Properties.Single();
            // The list is typed to the key's CLR type so that Contains compares values of the
            // column's own type.
            var values = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(key.ClrType));
            foreach (var id in ids)
            {
                // Each id is converted to the key type, e.g. a long 5 becomes int 5 for an int
                // key; an id already of the key type passes through as it is.
                values.Add(Convert.ChangeType(id, key.ClrType));
            }

            var entity = Expression.Parameter(typeof(TEntity), "e");
            // Reading the list through a StrongBox field makes EF Core treat it like a captured
            // variable instead of an inline constant.
            var box = Activator.CreateInstance(typeof(StrongBox<>).MakeGenericType(values.GetType()), values);
            // EF.Property reaches the key by its model name, so no compile-time property is
            // needed; the result has the shape e => list.Contains(EF.Property<TKey>(e, keyName)).
            var contains = Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { key.ClrType },
                Expression.Field(Expression.Constant(box), "Value"),
                Expression.Call(typeof(EF), nameof(EF.Property), new[] { key.ClrType }, entity, Expression.Constant(key.Name)));
            return Expression.Lambda<Func<TEntity, bool>>(contains, entity);
        }

        #endregion

        #region 写入辅助

        private async Task<int> SaveAsync(CancellationToken cancellationToken)
        {
            try
            {
                return await Db.SaveChangesAsync(cancellationToken);
            }
            finally
            {
                // The tracker is cleared after success and failure alike, so nothing attached by
                // one call carries into the next call on the shared context.
                Db.ChangeTracker.Clear();
            }
        }

        private async Task<int> InsertEntitiesAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken)
        {
            // AddRange marks the entities Added, and any store-generated key values are written
            // back onto the passed instances during the save.
            Db.AddRange(entities);
            return await SaveAsync(cancellationToken);
        }

        private async Task<int> UpdateEntitiesAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken)
        {
            // Whole-entity updates are refused when the entity's DataTableName sets
            // IsDisabledUpdateAll; the expression-based UpdateAsync does not make this check.
            if (TableAttribute?.IsDisabledUpdateAll == true)
            {
                throw new AbpException($"{typeof(TEntity).Name} 已禁用直接更新所有值，只能按条件表达式更新");
            }

            // UpdateRange marks every property modified, so every column is written; for keys that
            // EF Core generates, an entity whose key is still the default is tracked as Added
            // instead.
            Db.UpdateRange(entities);
            return await SaveAsync(cancellationToken);
        }

        /// <summary>
        /// Logical delete sets IsDeleted on ISoftDelete entities; every other delete removes the rows,
        /// unless the entity's DataTableName disables removal.
        /// </summary>
        private async Task<int> DeleteEntitiesAsync(IEnumerable<TEntity> entities, bool logical, CancellationToken cancellationToken)
        {
            // Materialized once so that a lazy sequence is enumerated a single time.
            var list = entities.ToList();
            if (logical && typeof(ISoftDelete).IsAssignableFrom(typeof(TEntity)))
            {
                foreach (var entity in list)
                {
                    var entry = Db.Entry(entity);
                    if (entry.State == EntityState.Detached)
                    {
                        // A detached entity is attached as Unchanged so that setting IsDeleted
                        // below marks only that column; SaveChangesAsync then sees the entity as
                        // modified and stamps its modification fields.
                        entry.State = EntityState.Unchanged;
                    }

                    entry.Property(nameof(ISoftDelete.IsDeleted)).CurrentValue = true;
                }
            }
            else
            {
                // The delete ban is checked only on physical removal; soft-deleting an ISoftDelete
                // entity passes it.
                CheckDeleteEnabled();
                // Detached entities are attached and marked Deleted, so their rows are matched by
                // key.
                Db.RemoveRange(list);
            }

            return await SaveAsync(cancellationToken);
        }

        private async Task<int> DeleteWhereAsync(Expression<Func<TEntity, bool>> whereExpression, bool logical, CancellationToken cancellationToken)
        {
            // Logical deletes load rows through the query filters, while physical deletes ignore
            // them, so rows the filters hide can also be removed; either way the rows are loaded
            // tracked.
            var set = logical ? Db.Set<TEntity>() : Db.Set<TEntity>().IgnoreQueryFilters();
            // When nothing matches, nothing is saved and the result is 0.
            return await DeleteEntitiesAsync(await set.Where(whereExpression).ToListAsync(cancellationToken), logical, cancellationToken);
        }

        private static void CheckDeleteEnabled()
        {
            if (TableAttribute?.IsDisabledDelete == true)
            {
                throw new AbpException($"{typeof(TEntity).Name} 已禁用删除功能，只能逻辑删除");
            }
        }

        private async Task<bool> ExistsAsync(TEntity entity, CancellationToken cancellationToken)
        {
            // Single throws for an entity with a composite key.
            var key = entity.GetKeys().Single();
            // A null key or a value-type default such as 0 or Guid.Empty counts as new without any
            // query: key 0 means insert, while key 42 is looked up.
            var isDefault = key == null || (key.GetType().IsValueType && key.Equals(Activator.CreateInstance(key.GetType())));
            // The lookup ignores query filters, so a soft-deleted row with the same key still
            // counts as existing and leads to an update.
            return !isDefault && await Db.Set<TEntity>().IgnoreQueryFilters().AnyAsync(ByIds(new[] { key }), cancellationToken);
        }

        #endregion

        #region IRepository

        /// <summary>
        /// Untracked, like every read in this class.
        /// </summary>
        public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult(Query);

        public IQueryable<TEntity> WithDetails() => Query;

        /// <summary>
        /// Each selector adds an Include to the untracked query, in the order given.
        /// </summary>
        public IQueryable<TEntity> WithDetails(params Expression<Func<TEntity, object>>[] propertySelectors) => propertySelectors.Aggregate(Query, (query, selector) => query.Include(selector));

        public Task<IQueryable<TEntity>> WithDetailsAsync() => Task.FromResult(WithDetails());

        public Task<IQueryable<TEntity>> WithDetailsAsync(params Expression<Func<TEntity, object>>[] propertySelectors) => Task.FromResult(WithDetails(propertySelectors));

        /// <summary>
        /// FirstOrDefault without an order returns an arbitrary row when several match, and null
        /// when none does.
        /// </summary>
        public Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default) => Where(predicate).FirstOrDefaultAsync(cancellationToken);

        public async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            // Turns the null from FindAsync into an AbpException.
            return await FindAsync(predicate, includeDetails, cancellationToken) ?? throw new AbpException($"未找到 {typeof(TEntity).Name} 实体");
        }

        public Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default) => Query.ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default) => Where(predicate).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetPagedListAsync(int skipCount, int maxResultCount, string sorting, bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            // A null or blank sorting leaves the rows unordered before Skip and Take.
            return Order(Query, sorting).Skip(skipCount).Take(maxResultCount).ToListAsync(cancellationToken);
        }

        public Task<long> GetCountAsync(CancellationToken cancellationToken = default) => Query.LongCountAsync(cancellationToken);

        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            await InsertEntitiesAsync(new[] { entity }, cancellationToken);
            // The same instance comes back, now carrying any store-generated values.
            return entity;
        }

        public Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default) => InsertEntitiesAsync(entities, cancellationToken);

        public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            await UpdateEntitiesAsync(new[] { entity }, cancellationToken);
            return entity;
        }

        public Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default) => UpdateEntitiesAsync(entities, cancellationToken);

        /// <summary>
        /// These entity-based deletes pass logical = true, so ISoftDelete entities are flagged
        /// rather than removed.
        /// </summary>
        public Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default) => DeleteEntitiesAsync(new[] { entity }, true, cancellationToken);

        public Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default) => DeleteEntitiesAsync(entities, true, cancellationToken);

        public Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false, CancellationToken cancellationToken = default) => DeleteWhereAsync(predicate, true, cancellationToken);

        /// <summary>
        /// Removes the matching rows with one DELETE statement.
        /// </summary>
        public async Task DeleteDirectAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        {
            CheckDeleteEnabled();
            // ExecuteDeleteAsync sends one DELETE without loading rows, so the SaveChangesAsync
            // override does not run and no DataExecuting or DataExecuted call is made, though the
            // command interceptor still reports the SQL; query filters are ignored.
            await Db.Set<TEntity>().IgnoreQueryFilters().Where(predicate).ExecuteDeleteAsync(cancellationToken);
        }

        #endregion

        #region IRepository_Single

        public Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) => Where(whereExpression).FirstOrDefaultAsync(cancellationToken);

        public Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderByExpression, orderByDesc).FirstOrDefaultAsync(cancellationToken);

        public Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, string orderBySort, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderBySort).FirstOrDefaultAsync(cancellationToken);

        public Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderByExpressionDictionary).FirstOrDefaultAsync(cancellationToken);

        public Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderBySortDictionary).FirstOrDefaultAsync(cancellationToken);

        /// <summary>
        /// Query filters apply to this lookup, unlike the existence check in ExistsAsync.
        /// </summary>
        public Task<TEntity> FindByIdAsync(object id, CancellationToken cancellationToken = default) => Query.FirstOrDefaultAsync(ByIds(new[] { id }), cancellationToken);

        public Task<TEntity> GetByIdAsync(object id, CancellationToken cancellationToken = default) => FindByIdAsync(id, cancellationToken);

        public Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) => FindAsync(whereExpression, true, cancellationToken);

        public Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) => GetAsync(whereExpression, true, cancellationToken);

        public Task<bool> AnyAsync(CancellationToken cancellationToken = default) => Query.AnyAsync(cancellationToken);

        public Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) => Where(whereExpression).AnyAsync(cancellationToken);

        /// <summary>
        /// AllAsync is true for an empty table.
        /// </summary>
        public Task<bool> AllAsync(Expression<Func<TEntity, bool>> withExpression, CancellationToken cancellationToken = default) => Query.AllAsync(withExpression, cancellationToken);

        public Task<bool> AllAsync(Expression<Func<TEntity, bool>> withExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) => Where(whereExpression).AllAsync(withExpression, cancellationToken);

        #endregion

        #region IRepository_Math

        /// <summary>
        /// CountAsync returns an int; LongCountAsync covers counts beyond int range.
        /// </summary>
        public Task<int> CountAsync(CancellationToken cancellationToken = default) => Query.CountAsync(cancellationToken);

        public Task<int> CountAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) => Where(whereExpression).CountAsync(cancellationToken);

        public Task<long> LongCountAsync(CancellationToken cancellationToken = default) => Query.LongCountAsync(cancellationToken);

        public Task<long> LongCountAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) => Where(whereExpression).LongCountAsync(cancellationToken);

        public Task<TSumKey> SumAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
            where TSumKey : IComparable, IComparable<TSumKey>, IConvertible, IEquatable<TSumKey>
        {
            return AggregateAsync(nameof(EntityFrameworkQueryableExtensions.SumAsync), keyExpression, whereExpression, cancellationToken);
        }

        public Task<TSumKey> AverageAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
            where TSumKey : IComparable, IComparable<TSumKey>, IConvertible, IEquatable<TSumKey>
        {
            return AggregateAsync(nameof(EntityFrameworkQueryableExtensions.AverageAsync), keyExpression, whereExpression, cancellationToken);
        }

        public Task<TSumKey> MaxAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
            where TSumKey : IComparable, IComparable<TSumKey>, IConvertible, IEquatable<TSumKey>
        {
            // On an empty match, EF Core's MaxAsync and MinAsync throw for a non-nullable result
            // type, while SumAsync yields 0.
            return Where(whereExpression).MaxAsync(keyExpression, cancellationToken);
        }

        public Task<TSumKey> MinAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
            where TSumKey : IComparable, IComparable<TSumKey>, IConvertible, IEquatable<TSumKey>
        {
            return Where(whereExpression).MinAsync(keyExpression, cancellationToken);
        }

        /// <summary>
        /// EF Core's SumAsync and AverageAsync exist only for the numeric types, so the overload for
        /// TSumKey is found at run time and its result converted back to TSumKey.
        /// </summary>
        private async Task<TSumKey> AggregateAsync<TSumKey>(string name, Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken)
        {
            // Only the non-generic overload whose first parameter is IQueryable<TSumKey> fits,
            // e.g. SumAsync(IQueryable<int>, CancellationToken) for int; a type with no such
            // overload makes Single throw.
            var method = typeof(EntityFrameworkQueryableExtensions).GetMethods()
                .Single(m => m.Name == name && !m.IsGenericMethod && m.GetParameters()[0].ParameterType == typeof(IQueryable<TSumKey>));
            // The projected column query is the single queryable argument, and Invoke returns the
            // task untyped.
            var task = (Task)method.Invoke(null, new object[] { Where(whereExpression).Select(keyExpression), cancellationToken });
            // Awaited first so that reading Result below does not block.
            await task;
            // dynamic reads Result from the task's runtime type; AverageAsync over int returns
            // double, so averaging 1 and 2 gives 1.5, which Convert.ChangeType rounds to 2.
            return (TSumKey)Convert.ChangeType(((dynamic)task).Result, typeof(TSumKey));
        }

        #endregion

        #region IRepository_List

        public Task<List<TEntity>> GetListAsync(CancellationToken cancellationToken = default) => Query.ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) => Where(whereExpression).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Query, orderByExpression, orderByDesc).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default) => Order(Query, orderByExpressionDictionary).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderByExpression, orderByDesc).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderByExpressionDictionary).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Query, orderBySort, orderByDesc).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default) => Order(Query, orderBySortDictionary).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderBySort, orderByDesc).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderBySortDictionary).ToListAsync(cancellationToken);

        #endregion

        #region IRepository_CountList

        /// <summary>
        /// Take applies after ordering, so count 5 gives the first five rows of that order.
        /// </summary>
        public Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Query, orderByExpression, orderByDesc).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(int count, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default) => Order(Query, orderByExpressionDictionary).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderByExpression, orderByDesc).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderByExpressionDictionary).Take(count).ToListAsync(cancellationToken);

        /// <summary>
        /// skipCount 20 and count 10 return rows 21 to 30 of the ordering.
        /// </summary>
        public Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Query, orderByExpression, orderByDesc).Skip(skipCount).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default) => Order(Query, orderByExpressionDictionary).Skip(skipCount).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderByExpression, orderByDesc).Skip(skipCount).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderByExpressionDictionary).Skip(skipCount).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(int count, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Query, orderBySort, orderByDesc).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(int count, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default) => Order(Query, orderBySortDictionary).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderBySort, orderByDesc).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderBySortDictionary).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Query, orderBySort, orderByDesc).Skip(skipCount).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default) => Order(Query, orderBySortDictionary).Skip(skipCount).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderBySort, orderByDesc).Skip(skipCount).Take(count).ToListAsync(cancellationToken);

        public Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default) => Order(Where(whereExpression), orderBySortDictionary).Skip(skipCount).Take(count).ToListAsync(cancellationToken);

        #endregion

        #region IRepository_PageList

        /// <summary>
        /// No ordering is applied here, so which rows fall on a page is left to the database.
        /// </summary>
        public Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, CancellationToken cancellationToken = default) => PageAsync(Where(whereExpression), q => q, pageIndex, pageSize, cancellationToken);

        public Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default) => PageAsync(Where(whereExpression), q => Order(q, orderByExpression, orderByDesc), pageIndex, pageSize, cancellationToken);

        public Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default) => PageAsync(Where(whereExpression), q => Order(q, orderByExpressionDictionary), pageIndex, pageSize, cancellationToken);

        public Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, string sortColumn, bool orderByDesc = false, CancellationToken cancellationToken = default) => PageAsync(Where(whereExpression), q => Order(q, sortColumn, orderByDesc), pageIndex, pageSize, cancellationToken);

        public Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default) => PageAsync(Where(whereExpression), q => Order(q, orderBySortDictionary), pageIndex, pageSize, cancellationToken);

        #endregion

        #region IRepository_Bulk

        /// <summary>
        /// Bulk insert and update go through the same single-save path as the other writes.
        /// </summary>
        public Task<int> BulkInsertAsync(IEnumerable<TEntity> entitys, CancellationToken cancellationToken = default) => InsertEntitiesAsync(entitys, cancellationToken);

        public Task<int> BulkUpdateAsync(IEnumerable<TEntity> entitys, CancellationToken cancellationToken = default) => UpdateEntitiesAsync(entitys, cancellationToken);

        public async Task<(bool control, int insertCount, int updateCount)> BulkInsertOrUpdateAsync(IEnumerable<TEntity> entitys, CancellationToken cancellationToken = default)
        {
            var inserts = new List<TEntity>();
            var updates = new List<TEntity>();
            // One existence query is run for each entity whose key is not a default.
            foreach (var entity in entitys)
            {
                (await ExistsAsync(entity, cancellationToken) ? updates : inserts).Add(entity);
            }

            // Inserts are saved first in one save and updates in another after them, each only
            // when its list is not empty.
            var insertCount = inserts.Count > 0 ? await InsertEntitiesAsync(inserts, cancellationToken) : 0;
            var updateCount = updates.Count > 0 ? await UpdateEntitiesAsync(updates, cancellationToken) : 0;
            // The first element is true whenever the method returns.
            return (true, insertCount, updateCount);
        }

        #endregion

        #region IRepository_Insert

        public async Task<bool> InsertAsync(TEntity entity, CancellationToken cancellationToken = default) => await InsertEntitiesAsync(new[] { entity }, cancellationToken) > 0;

        /// <summary>
        /// An empty list saves 0 rows and gives false.
        /// </summary>
        public async Task<bool> InsertListAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default) => await InsertEntitiesAsync(entities, cancellationToken) > 0;

        public async Task<bool> InsertOrUpdateAsync(TEntity entity, CancellationToken cancellationToken = default) => await InsertOrUpdateListAsync(new[] { entity }, cancellationToken);

        public async Task<bool> InsertOrUpdateListAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default)
        {
            var (_, insertCount, updateCount) = await BulkInsertOrUpdateAsync(entities, cancellationToken);
            // True when at least one row was inserted or updated.
            return insertCount + updateCount > 0;
        }

        /// <summary>
        /// A key beyond int range makes Convert.ToInt32 throw OverflowException.
        /// </summary>
        public async Task<int> InsertReturnIdentityAsync(TEntity entity, CancellationToken cancellationToken = default) => Convert.ToInt32(await InsertReturnBigIdentityAsync(entity, cancellationToken));

        public async Task<long> InsertReturnBigIdentityAsync(TEntity entity, CancellationToken cancellationToken = default)
        {
            await InsertEntitiesAsync(new[] { entity }, cancellationToken);
            // The key is read after the save, once EF Core has written any generated value back; a
            // Guid key cannot go through Convert.ToInt64 and throws InvalidCastException.
            return Convert.ToInt64(entity.GetKeys().Single());
        }

        public async Task<TEntity> InsertReturnEntityAsync(TEntity entity, CancellationToken cancellationToken = default) => await InsertAsync(entity, false, cancellationToken);

        #endregion

        #region IRepository_Update

        public async Task<bool> UpdateAsync(TEntity entity, CancellationToken cancellationToken = default) => await UpdateEntitiesAsync(new[] { entity }, cancellationToken) > 0;

        public async Task<bool> UpdateListAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default) => await UpdateEntitiesAsync(entities, cancellationToken) > 0;

        /// <summary>
        /// Applies the member-init expression, e.g. x => new T { Age = x.Age + 1 }, to at most
        /// <see cref="MaxUpdateRows"/> matching rows.
        /// </summary>
        public async Task<bool> UpdateAsync(Expression<Func<TEntity, TEntity>> updateExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // Only the form x => new T { ... } is accepted; x => x, for example, throws
            // ArgumentException.
            if (updateExpression.Body is not MemberInitExpression memberInit)
            {
                throw new ArgumentException("更新表达式必须是 x => new T { ... } 的形式", nameof(updateExpression));
            }

            // Only the members named in the initializer are copied back; every other property of
            // the new object is ignored.
            var members = memberInit.Bindings.Select(b => (PropertyInfo)b.Member).ToList();
            // Compiled once and run in memory against each loaded row rather than translated to
            // SQL.
            var update = updateExpression.Compile();
            // Rows are loaded tracked; with more than MaxUpdateRows matches, Take without an order
            // leaves open which 1000 rows are updated.
            foreach (var entity in await Db.Set<TEntity>().Where(whereExpression).Take(MaxUpdateRows).ToListAsync(cancellationToken))
            {
                // For x => new Book { Year = x.Year + 1 } and a row with Year 1961, update returns
                // a Book with Year 1962, and only Year is copied onto the tracked row.
                var values = update(entity);
                var entry = Db.Entry(entity);
                foreach (var member in members)
                {
                    entry.Property(member.Name).CurrentValue = member.GetValue(values);
                }
            }

            // False when no row matched.
            return await SaveAsync(cancellationToken) > 0;
        }

        #endregion

        #region IRepository_Delete

        public async Task<bool> DeleteAsync(TEntity entity, CancellationToken cancellationToken = default) => await DeleteEntitiesAsync(new[] { entity }, true, cancellationToken) > 0;

        public async Task<bool> DeleteListAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default) => await DeleteEntitiesAsync(entities, true, cancellationToken) > 0;

        public async Task<bool> DeleteAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) => await DeleteWhereAsync(whereExpression, true, cancellationToken) > 0;

        public Task<bool> DeleteByIdAsync(object id, CancellationToken cancellationToken = default) => DeleteByIdsAsync(new[] { id }, cancellationToken);

        /// <summary>
        /// ByIds builds the key filter; ids that match no row are simply not counted, and no match
        /// at all gives false.
        /// </summary>
        public async Task<bool> DeleteByIdsAsync(IEnumerable<object> ids, CancellationToken cancellationToken = default) => await DeleteWhereAsync(ByIds(ids), true, cancellationToken) > 0;

        /// <summary>
        /// The Real variants pass logical = false: rows are removed outright, query filters are
        /// bypassed when matching by expression or id, and the delete ban is checked.
        /// </summary>
        public async Task<bool> DeleteRealAsync(TEntity entity, CancellationToken cancellationToken = default) => await DeleteEntitiesAsync(new[] { entity }, false, cancellationToken) > 0;

        public async Task<bool> DeleteRealListAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default) => await DeleteEntitiesAsync(entities, false, cancellationToken) > 0;

        public async Task<bool> DeleteRealAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) => await DeleteWhereAsync(whereExpression, false, cancellationToken) > 0;

        public Task<bool> DeleteRealByIdAsync(object id, CancellationToken cancellationToken = default) => DeleteRealByIdsAsync(new[] { id }, cancellationToken);

        public async Task<bool> DeleteRealByIdsAsync(IEnumerable<object> ids, CancellationToken cancellationToken = default) => await DeleteWhereAsync(ByIds(ids), false, cancellationToken) > 0;

        #endregion

        /// <summary>
        /// "Name desc, Age" gives { Name: true, Age: false }: the value says descending.
        /// </summary>
        public Dictionary<string, bool> ConvertSortingToDictionary(string sorting)
        {
            var result = new Dictionary<string, bool>();
            // Null sorting yields an empty dictionary; empty parts between commas are dropped and
            // each part is trimmed.
            foreach (var part in (sorting ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // The first word is the column, and only a second word equal to desc in any case
                // means descending, so "Age asc" and "Age" both give false; a repeated column
                // keeps its last setting, e.g. "Age, Age desc" gives { Age: true }.
                result[words[0]] = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
            }

            return result;
        }

        /// <summary>
        /// The EF Core context belongs to the database services, which dispose it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// 带主键类型的数据仓储
    /// </summary>
    public class DbRepository<TEntity, TKey> : DbRepository<TEntity>, IDbRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>, new()
    {
        internal DbRepository(DatabaseServices services) : base(services)
        {
        }

        public async Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            // A missing row becomes an AbpException naming the entity and the id.
            return await FindByIdAsync(id, cancellationToken) ?? throw new AbpException($"未找到 {typeof(TEntity).Name} 实体: {id}");
        }

        public Task<TEntity> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default) => FindByIdAsync(id, cancellationToken);

        /// <summary>
        /// The bool result is dropped by the plain Task return type.
        /// </summary>
        public Task DeleteAsync(TKey id, bool autoSave = false, CancellationToken cancellationToken = default) => DeleteByIdAsync(id, cancellationToken);

        public Task DeleteManyAsync(IEnumerable<TKey> ids, bool autoSave = false, CancellationToken cancellationToken = default) => DeleteByIdsAsync(ids, cancellationToken);

        /// <summary>
        /// The cast to object selects the base overload; without it the call would resolve to this
        /// method itself.
        /// </summary>
        public Task<TEntity> FindByIdAsync(TKey id, CancellationToken cancellationToken = default) => FindByIdAsync((object)id, cancellationToken);

        public Task<TEntity> GetByIdAsync(TKey id, CancellationToken cancellationToken = default) => GetByIdAsync((object)id, cancellationToken);

        public Task<bool> DeleteByIdAsync(TKey id, CancellationToken cancellationToken = default) => DeleteByIdAsync((object)id, cancellationToken);

        /// <summary>
        /// Cast&lt;object&gt; boxes each key so that the base's object-based id path can convert it
        /// back to the key type.
        /// </summary>
        public Task<bool> DeleteByIdsAsync(IEnumerable<TKey> ids, CancellationToken cancellationToken = default) => DeleteByIdsAsync(ids.Cast<object>(), cancellationToken);

        public Task<bool> DeleteRealByIdAsync(TKey id, CancellationToken cancellationToken = default) => DeleteRealByIdAsync((object)id, cancellationToken);

        public Task<bool> DeleteRealByIdsAsync(IEnumerable<TKey> ids, CancellationToken cancellationToken = default) => DeleteRealByIdsAsync(ids.Cast<object>(), cancellationToken);
    }
}
