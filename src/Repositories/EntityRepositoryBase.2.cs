/*
 * Wraps a database-specific entity repository behind the IEntityRepository contract and forwards
 * each data operation to it. Each operation first gets the inner IDbRepository through
 * GetDbContextRepositoryAsync. That method resolves the database context for TDbContext from the
 * injected provider, builds the inner repository once, and reuses it until Dispose releases it.
 * Synchronous members reach the same instance by blocking on that asynchronous path. Every method
 * that takes a cancellation token passes it through GetCancellationToken, so a default token is
 * replaced by the provider's token. Results and exceptions come from the inner repository, and
 * this class adds no filtering or mapping of its own.
 */
using Clarity.Abp.ORMCore.Data;
using Clarity.Abp.ORMCore.DbRepositories;
using Clarity.Abp.ORMCore.Repositories.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Threading;
using Volo.Abp.Uow;

namespace Clarity.Abp.ORMCore.Repositories
{
    /// <summary>
    /// Generic over the context type, which decides which database context the provider hands out,
    /// and over the entity type. TEntity must be a reference type with a parameterless constructor
    /// that implements ABP's IEntity. Implementing IUnitOfWorkEnabled opts the class into ABP's
    /// unit-of-work interception. The virtual members let a derived repository replace single
    /// operations while keeping the shared inner-repository cache.
    /// </summary>
    public class EntityRepositoryBase<TDbContext, TEntity>
        : IEntityRepository<TEntity>, IUnitOfWorkEnabled
        where TDbContext : IDatabaseContext
        where TEntity : class, IEntity, new()
    {
        /// <summary>
        /// Assigned once in the constructor and not replaced afterwards. It supplies the database
        /// context for TDbContext and, through LazyServiceProvider, every other service this class
        /// resolves.
        /// </summary>
        protected readonly IDatabaseContextProvider _dbContextProvider;

        /// <summary>
        /// Taken from the context provider instead of being injected separately. The lazily
        /// resolved services below therefore come from the service provider that the context
        /// provider exposes.
        /// </summary>
        public IAbpLazyServiceProvider LazyServiceProvider => _dbContextProvider.LazyServiceProvider;

        /// <summary>
        /// Resolved through the lazy provider on access. LazyGetRequiredService throws when
        /// IDataFilter is not registered, so a missing registration shows up only when this
        /// property is read, not at construction.
        /// </summary>
        public IDataFilter DataFilter => LazyServiceProvider.LazyGetRequiredService<IDataFilter>();

        /// <summary>
        /// Follows the same required-service rule as DataFilter: a missing ICurrentTenant
        /// registration surfaces only when this property is read.
        /// </summary>
        public ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();

        /// <summary>
        /// Unlike the two properties above, this uses the optional lookup with a fallback. When no
        /// ICancellationTokenProvider is registered, the null provider is returned and
        /// GetCancellationToken keeps working.
        /// </summary>
        public ICancellationTokenProvider CancellationTokenProvider => LazyServiceProvider.LazyGetService<ICancellationTokenProvider>(NullCancellationTokenProvider.Instance);

        /// <summary>
        /// Chooses the token that each forwarding method hands to the inner repository.
        /// FallbackToProvider keeps preferredValue when the caller supplied a real token and
        /// otherwise takes the provider's current token. A call made with the default argument
        /// therefore still honours whatever token the registered provider exposes; with the null
        /// provider the result cannot be cancelled.
        /// </summary>
        protected virtual CancellationToken GetCancellationToken(CancellationToken preferredValue = default)
        {
            return CancellationTokenProvider.FallbackToProvider(preferredValue);
        }

        /// <summary>
        /// Blocks the calling thread only while the context is resolved for the first time. Once
        /// the repository is cached, the asynchronous method finishes without awaiting and returns
        /// an already completed task, so later synchronous calls do not wait.
        /// </summary>
        protected virtual IDbRepository<TEntity> GetDbContextRepository()
        {
            // Only the synchronous members come here. They wait on the asynchronous form, which
            // takes the lock only once the context is resolved, and a failed lookup throws its own
            // exception rather than an AggregateException.
            return GetDbContextRepositoryAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The asynchronous calls come here: the context is awaited, so no thread blocks on it, and
        /// only the assignment runs under the lock.
        /// </summary>
        protected virtual async Task<IDbRepository<TEntity>> GetDbContextRepositoryAsync()
        {
            // Unlocked first check. When the repository already exists, the method neither asks
            // the provider for a context nor takes the lock.
            if (dbContextRepository is null)
            {
                // The context has to be awaited before entering the lock, because C# does not
                // allow await inside a lock statement. Two callers that both saw null can each get
                // this far and each resolve a context.
                var dbContext = await GetDbContextAsync();
                // Uses the same monitor as Dispose. A Dispose running on another thread therefore
                // either finishes before this block starts or waits until it ends.
                lock (this)
                {
                    // Second check inside the lock. If another caller assigned the field while
                    // this one was awaiting its context, that earlier repository is kept and no
                    // second repository is requested.
                    if (dbContextRepository is null)
                    {
                        // The repository comes from the database context. Every later call reuses
                        // this one instance until Dispose clears it, after which the next call
                        // builds a new one.
                        dbContextRepository = dbContext.GetDbRepository<TEntity>();
                    }
                }
            }

            // Read after the lock is released. On the fast path and after a build, this is the
            // cached instance that later calls share.
            return dbContextRepository;
        }

        /// <summary>
        /// Set only by GetDbContextRepositoryAsync and cleared only by Dispose, both under lock(this).
        /// Null means the repository has not been built yet, or has been disposed.
        /// </summary>
        private IDbRepository<TEntity> dbContextRepository = null;

        /// <summary>
        /// Stores the provider and nothing else. No context or inner repository is created here, so
        /// construction does not touch the database, and the first data call pays the cost of
        /// resolving both.
        /// </summary>
        public EntityRepositoryBase(IDatabaseContextProvider dbContextProvider)
        {
            _dbContextProvider = dbContextProvider;
        }

        /// <summary>
        /// Disposes only the repository obtained from the context, not the database context itself,
        /// and clears the cached reference under the shared lock. A second call does nothing,
        /// because the field is already null when the null-conditional call runs.
        /// </summary>
        public virtual void Dispose()
        {
            lock (this)
            {
                dbContextRepository?.Dispose();
                dbContextRepository = null;
            }
        }

        /// <summary>
        /// Lets callers run the queryables from GetQueryableAsync or WithDetailsAsync
        /// asynchronously without depending on one ORM's extension methods. Resolution is required,
        /// so a missing registration throws when this property is read.
        /// </summary>
        public IAsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.LazyGetRequiredService<IAsyncQueryableExecuter>();

        #region 基本

        /// <summary>
        /// Reading this property is enough to create the inner repository, blocking the thread on
        /// first use. A null value from the inner repository is passed through unchanged.
        /// </summary>
        public bool? IsChangeTrackingEnabled => GetDbContextRepository().IsChangeTrackingEnabled;

        /// <summary>
        /// 获取数据库上下文实例
        /// </summary>
        /// <returns></returns>
        public virtual async Task<IDatabaseContext> GetDbContextAsync()
        {
            // Asks the provider for the context that belongs to TDbContext on every call; nothing
            // is cached here. The context is returned as IDatabaseContext, the interface that
            // GetDbContextRepositoryAsync uses to call GetDbRepository.
            return (IDatabaseContext)(await _dbContextProvider.GetDbContextAsync<TDbContext>());
        }

        /// <summary>
        /// 将排序字符串转换为字典类型
        /// </summary>
        /// <param name="sorting"></param>
        /// <returns></returns>
        public Dictionary<string, bool> ConvertSortingToDictionary(string sorting)
        {
            // Parsing is done entirely by the inner repository, and the call blocks on first use.
            // The Dictionary<string, bool> it returns has the same type as the
            // orderBySortDictionary parameters of the list, page and first-row overloads below.
            return GetDbContextRepository().ConvertSortingToDictionary(sorting);
        }
        #endregion

        /// <summary>
        /// 获取可查询对象
        /// </summary>
        /// <returns></returns>
        [Obsolete("不支持GetQueryableAsync方法")]
        public async Task<IQueryable<TEntity>> GetQueryableAsync()
        {
            // Still compiles, with an obsolete warning, and still forwards. The inner await gets
            // the repository and the outer await runs the operation; this two-step pattern repeats
            // in every asynchronous member. The queryable is returned without being enumerated
            // here.
            return await (await GetDbContextRepositoryAsync()).GetQueryableAsync();
        }

        /// <summary>
        /// 含明细查询语句块，EF Core要求控件为导航属性.ThenInclude()
        /// </summary>
        /// <returns></returns>
        [Obsolete("不支持WithDetails方法")]
        public IQueryable<TEntity> WithDetails()
        {
            // Synchronous, so it blocks on first use. No selectors are passed, which leaves the
            // choice of related data entirely to the inner repository.
            return GetDbContextRepository().WithDetails();
        }
        /// <summary>
        /// 含明细查询语句块，EF Core要求控件为导航属性.ThenInclude()
        /// </summary>
        /// <param name="propertySelectors"></param>
        /// <returns></returns>
        [Obsolete("不支持WithDetails方法")]
        public IQueryable<TEntity> WithDetails(params Expression<Func<TEntity, object>>[] propertySelectors)
        {
            // The params array lets callers write WithDetails(x => x.Items, x => x.Owner), and the
            // array is forwarded as is. A call with no arguments binds to the parameterless
            // overload above, because C# prefers the normal form over the expanded params form.
            return GetDbContextRepository().WithDetails(propertySelectors);
        }
        /// <summary>
        /// 含明细查询语句块，EF Core要求控件为导航属性.ThenInclude()
        /// </summary>
        /// <returns></returns>
        [Obsolete("不支持WithDetailsAsync方法")]
        public async Task<IQueryable<TEntity>> WithDetailsAsync()
        {
            // Asynchronous counterpart of WithDetails() that awaits the repository instead of
            // blocking on it. It carries the same obsolete warning and forwards all the same.
            return await (await GetDbContextRepositoryAsync()).WithDetailsAsync();
        }
        /// <summary>
        /// 含明细查询语句块，EF Core要求控件为导航属性
        /// </summary>
        /// <param name="propertySelectors"></param>
        /// <returns></returns>
        [Obsolete("不支持WithDetailsAsync方法")]
        public async Task<IQueryable<TEntity>> WithDetailsAsync(params Expression<Func<TEntity, object>>[] propertySelectors)
        {
            // As with WithDetails, a call without selectors binds to the overload without
            // parameters. Otherwise the selector array goes through unchanged.
            return await (await GetDbContextRepositoryAsync()).WithDetailsAsync(propertySelectors);
        }

        /// <summary>
        /// 分页查询-按指定条件
        /// </summary>
        /// <param name="whereExpression">条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, CancellationToken cancellationToken = default)
        {
            // Filtered page with no ordering argument, so the order of rows within the page is
            // whatever the inner repository applies. pageIndex and pageSize are passed on
            // unchanged, without range checks here.
            return await (await GetDbContextRepositoryAsync()).GetPageListAsync(whereExpression, pageIndex, pageSize, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 分页查询-按指定条件，按指定顺序
        /// </summary>
        /// <param name="whereExpression">条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="orderByExpression">排序字段，如name asc,age desc</param>
        /// <param name="orderByDesc">按字段排序方式,true=倒序desc,false=正序asc</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, Expression<Func<TEntity, object>> orderByExpression = null, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Ordering by one selector: for example, x => x.Name with orderByDesc true requests a
            // descending name order. A null selector is forwarded as null, and what happens then
            // is decided by the inner repository.
            return await (await GetDbContextRepositoryAsync()).GetPageListAsync(whereExpression, pageIndex, pageSize, orderByExpression, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 分页查询-按指定条件，按指定顺序
        /// </summary>
        /// <param name="whereExpression">条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="orderByExpressionDictionary">排序字典，如name asc,age desc</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default)
        {
            // Several sort keys passed as one dictionary of selectors and flags. How the keys rank
            // against each other is decided by the inner repository's reading of the dictionary.
            return await (await GetDbContextRepositoryAsync()).GetPageListAsync(whereExpression, pageIndex, pageSize, orderByExpressionDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 分页查询-按指定条件，按指定顺序
        /// </summary>
        /// <param name="whereExpression">条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="sortColumn">排序字段，如name asc,age desc</param>
        /// <param name="orderByDesc">按字段排序方式,true=倒序desc,false=正序asc</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, string sortColumn, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Orders by a column named in text. The string is forwarded without any check here, so
            // a name that matches no column reaches the inner repository as written.
            return await (await GetDbContextRepositoryAsync()).GetPageListAsync(whereExpression, pageIndex, pageSize, sortColumn, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 分页查询-按指定条件，按指定顺序
        /// </summary>
        /// <param name="whereExpression">条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="orderBySortDictionary">排序字典，如name asc,age desc</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<PageListModel<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default)
        {
            // Text-keyed counterpart of the expression dictionary overload, and a dictionary from
            // ConvertSortingToDictionary fits this parameter. When passing null as the ordering
            // argument to these page overloads, cast it to the intended type: an untyped null
            // matches the expression, string and both dictionary forms, so the call is ambiguous.
            return await (await GetDbContextRepositoryAsync()).GetPageListAsync(whereExpression, pageIndex, pageSize, orderBySortDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="predicate">谓语</param>
        /// <param name="includeDetails">是否包含非跟踪详情，默认为false</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            // includeDetails defaults to false here, unlike FindAsync and GetAsync, where it
            // defaults to true. This method is not virtual, so a derived repository cannot
            // override it.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(predicate, includeDetails, GetCancellationToken(cancellationToken));
        }
        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="includeDetails">是否包含非跟踪详情，默认为false</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            // Whole set with no filter, where includeDetails is the only option. Also not virtual.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(includeDetails, GetCancellationToken(cancellationToken));
        }
        /// <summary>
        /// 查询列表
        /// </summary>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(CancellationToken cancellationToken = default)
        {
            // Unfiltered list without an includeDetails argument. It calls the inner overload that
            // takes only the token, so that overload's own behaviour decides whether details are
            // loaded.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按条件查询列表
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // Filter without ordering. This overload is virtual while the
            // predicate-plus-includeDetails overload above is not, so a subclass changing filtered
            // lists must override the right one.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 查询列表,可指定字段排序
        /// </summary>
        /// <param name="orderByExpression"></param>
        /// <param name="orderByDesc"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Unfiltered list ordered by one selector. Leaving orderByDesc at false requests the
            // ascending form.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(orderByExpression, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 查询列表,可指定字段排序
        /// </summary>
        /// <param name="orderByExpressionDictionary"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default)
        {
            // Unfiltered list ordered by several selectors in one dictionary.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(orderByExpressionDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按条件查询列表,可指定字段排序
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <param name="orderByExpression"></param>
        /// <param name="orderByDesc"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Filter and single-selector ordering together: for example, only active rows, ordered
            // by x => x.CreationTime with orderByDesc true.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(whereExpression, orderByExpression, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按条件查询列表,可指定字段排序
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <param name="orderByExpressionDictionary"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default)
        {
            // Filter plus multi-selector ordering. Both expression trees are forwarded
            // untranslated.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(whereExpression, orderByExpressionDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 查询列表，按指定顺序
        /// </summary>
        /// <param name="orderBySort"></param>
        /// <param name="orderByDesc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Orders by a column named in text, such as "Name" with orderByDesc true, and applies
            // no filter.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(orderBySort, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 查询列表，按指定顺序
        /// </summary>
        /// <param name="orderBySortDictionary"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default)
        {
            // Text column names with their flags in one dictionary, and no filter.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(orderBySortDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条件查询列表，按指定顺序
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <param name="orderBySort"></param>
        /// <param name="orderByDesc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Filter with one text-named sort column and a direction flag.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(whereExpression, orderBySort, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条件查询列表，按指定顺序
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <param name="orderBySortDictionary"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default)
        {
            // Filter with several text-named sort columns. This completes the set of list
            // overloads: with or without a filter, and with expression or text ordering, either
            // single or in a dictionary.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(whereExpression, orderBySortDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 物理删除
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Delete by predicate that returns a plain Task instead of a success flag. Passing
            // autoSave, even as false, selects this overload over DeleteAsync(whereExpression,
            // cancellationToken), because a bool cannot bind to the token parameter. Passing a
            // token in second place selects the Task<bool> overload instead.
            await (await GetDbContextRepositoryAsync()).DeleteAsync(predicate, autoSave, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 物理删除
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // The same split applies for a single entity. DeleteAsync(entity, true) lands here and
            // returns nothing, while DeleteAsync(entity, token) lands on the overload that returns
            // Task<bool>.
            await (await GetDbContextRepositoryAsync()).DeleteAsync(entity, autoSave, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 物理删除
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task DeleteDirectAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        {
            // Predicate delete without an autoSave option. How it differs from
            // DeleteAsync(predicate, autoSave) is decided entirely by the inner DeleteDirectAsync.
            await (await GetDbContextRepositoryAsync()).DeleteDirectAsync(predicate, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 物理删除
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Batch delete with autoSave. The sequence is forwarded without being enumerated here,
            // so a lazy sequence is evaluated by the inner repository.
            await (await GetDbContextRepositoryAsync()).DeleteManyAsync(entities, autoSave, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 删除实体方法
        /// </summary>
        /// <param name="deleteObj">b 需要删除的实体</param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteAsync(TEntity deleteObj, CancellationToken cancellationToken = default)
        {
            // Single-entity delete that reports success as a bool from the inner repository. This
            // family of delete methods has no autoSave option.
            return await (await GetDbContextRepositoryAsync()).DeleteAsync(deleteObj, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 删除实体方法
        /// </summary>
        /// <param name="deleteObjs">b 需要删除的实体</param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteListAsync(IEnumerable<TEntity> deleteObjs, CancellationToken cancellationToken = default)
        {
            // List form that returns one flag for the whole batch, not one per entity.
            return await (await GetDbContextRepositoryAsync()).DeleteListAsync(deleteObjs, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按条件删除方法
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // Predicate delete with a success flag. The overload above that takes autoSave
            // explains how the two are told apart at a call site.
            return await (await GetDbContextRepositoryAsync()).DeleteAsync(whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按主键标识删除方法
        /// </summary>
        /// <param name="id">主键标识</param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteByIdAsync(object id, CancellationToken cancellationToken = default)
        {
            // The id is cast to dynamic, so the inner DeleteByIdAsync overload is chosen at run
            // time from the id's actual type, such as a boxed int or a Guid. If no inner overload
            // accepts that type, the call throws at run time instead of failing to compile. The
            // awaited dynamic result is converted to bool on return.
            return await (await GetDbContextRepositoryAsync()).DeleteByIdAsync((dynamic)id, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按主键标识批量删除方法
        /// </summary>
        /// <param name="ids">单个或多个主键标识</param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteByIdsAsync(IEnumerable<object> ids, CancellationToken cancellationToken = default)
        {
            // The ids go through as IEnumerable<object> without the dynamic dispatch used for a
            // single id. The inner repository receives the boxed values exactly as given.
            return await (await GetDbContextRepositoryAsync()).DeleteByIdsAsync(ids, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 真实删除实体方法
        /// </summary>
        /// <param name="deleteObj">b 需要删除的实体</param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteRealAsync(TEntity deleteObj, CancellationToken cancellationToken = default)
        {
            // Calls the inner DeleteRealAsync instead of DeleteAsync. The difference between the
            // two exists only in the inner repository.
            return await (await GetDbContextRepositoryAsync()).DeleteRealAsync(deleteObj, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 真实删除实体方法
        /// </summary>
        /// <param name="deleteObjs">b 需要删除的实体列表</param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteRealListAsync(IEnumerable<TEntity> deleteObjs, CancellationToken cancellationToken = default)
        {
            // Batch form of DeleteRealAsync with one flag for the whole list.
            return await (await GetDbContextRepositoryAsync()).DeleteRealListAsync(deleteObjs, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 真实按条件删除方法
        /// </summary>
        /// <param name="whereExpression">lamdba条件表达式</param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteRealAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // Predicate form of DeleteRealAsync, with the expression forwarded untranslated.
            return await (await GetDbContextRepositoryAsync()).DeleteRealAsync(whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 真实按主键删除方法
        /// </summary>
        /// <param name="id">主键标识</param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteRealByIdAsync(object id, CancellationToken cancellationToken = default)
        {
            // Uses the same run-time overload selection on the id's type as DeleteByIdAsync. It
            // fails the same way, at run time, when no inner overload fits.
            return await (await GetDbContextRepositoryAsync()).DeleteRealByIdAsync((dynamic)id, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 真实按主键批量删除方法
        /// </summary>
        /// <param name="ids">单个或多个主键标识</param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteRealByIdsAsync(IEnumerable<object> ids, CancellationToken cancellationToken = default)
        {
            // Batch id form of the real delete, passed on without dynamic dispatch, like
            // DeleteByIdsAsync.
            return await (await GetDbContextRepositoryAsync()).DeleteRealByIdsAsync(ids, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条件查找单行记录
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <param name="includeDetails">是否包括明细信息</param>
        /// <returns></returns>
        public virtual async Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> whereExpression, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            // includeDetails defaults to true here, the opposite of the list methods. Whether a
            // missing row yields null or an exception is left to the inner FindAsync.
            return await (await GetDbContextRepositoryAsync()).FindAsync(whereExpression, includeDetails, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条件查询单行记录
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <param name="includeDetails">是否包括明细信息</param>
        /// <returns></returns>
        public virtual async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> whereExpression, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            // Takes the same arguments as FindAsync and differs only in the inner method it calls.
            // Any difference for a missing row lies in the inner GetAsync.
            return await (await GetDbContextRepositoryAsync()).GetAsync(whereExpression, includeDetails, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 通过指定的主键查找一个实体,找不到返回null
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual async Task<TEntity> FindByIdAsync(object id, CancellationToken cancellationToken = default)
        {
            // Dynamic dispatch on the id's run-time type selects the inner FindByIdAsync overload.
            // The awaited dynamic result is converted back to TEntity on return.
            return await (await GetDbContextRepositoryAsync()).FindByIdAsync((dynamic)id, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// Pairs with FindByIdAsync and uses the same run-time overload selection on id, but calls
        /// the inner GetByIdAsync.
        /// </summary>
        public virtual async Task<TEntity> GetByIdAsync(object id, CancellationToken cancellationToken = default)
        {
            return await (await GetDbContextRepositoryAsync()).GetByIdAsync((dynamic)id, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 返回实体类型
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <returns></returns>
        public virtual async Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // Has no includeDetails parameter, so the inner overload's own default applies.
            // FindAsync(where, token) binds here, because the token cannot fill the bool parameter
            // of the overload above.
            return await (await GetDbContextRepositoryAsync()).FindAsync(whereExpression, GetCancellationToken(cancellationToken));
        }
        /// <summary>
        /// 按指定条件查询单行记录
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <returns></returns>
        public virtual async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // Token-only counterpart of GetAsync with includeDetails. A token in second place
            // binds here for the same reason as with FindAsync.
            return await (await GetDbContextRepositoryAsync()).GetAsync(whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 获取单个(首条)
        /// </summary>
        public virtual async Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // First matching row with no ordering given, so which row comes first is up to the
            // inner repository.
            return await (await GetDbContextRepositoryAsync()).GetFirstAsync(whereExpression, GetCancellationToken(cancellationToken));
        }

        public virtual async Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // First row after ordering by one selector: for example, x => x.CreationTime with
            // orderByDesc true asks for the newest matching row.
            return await (await GetDbContextRepositoryAsync()).GetFirstAsync(whereExpression, orderByExpression, orderByDesc, GetCancellationToken(cancellationToken));
        }

        public virtual async Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, string orderBySort, CancellationToken cancellationToken = default)
        {
            // First row after a text sort. This overload has no separate direction flag.
            return await (await GetDbContextRepositoryAsync()).GetFirstAsync(whereExpression, orderBySort, GetCancellationToken(cancellationToken));
        }

        public virtual async Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default)
        {
            // Several selectors in one dictionary decide which matching row counts as first.
            return await (await GetDbContextRepositoryAsync()).GetFirstAsync(whereExpression, orderByExpressionDictionary, GetCancellationToken(cancellationToken));
        }

        public virtual async Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default)
        {
            // Several text-named columns decide which matching row counts as first.
            return await (await GetDbContextRepositoryAsync()).GetFirstAsync(whereExpression, orderBySortDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        ///  判断是否存在记录
        /// </summary>
        /// <returns></returns>
        public virtual async Task<bool> AnyAsync(CancellationToken cancellationToken = default)
        {
            // Existence check over the whole set, with no filter.
            return await (await GetDbContextRepositoryAsync()).AnyAsync(GetCancellationToken(cancellationToken));
        }

        /// <summary>
        ///  按指定条件判断是否存在
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <returns></returns>
        public virtual async Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // Filtered existence check, with the predicate forwarded as an expression tree.
            return await (await GetDbContextRepositoryAsync()).AnyAsync(whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// IQueryable.All语法
        /// </summary>
        /// <param name="withExpression"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<bool> AllAsync(Expression<Func<TEntity, bool>> withExpression, CancellationToken cancellationToken = default)
        {
            // Tests withExpression with no narrowing filter. The result for an empty table is
            // whatever the inner AllAsync returns.
            return await (await GetDbContextRepositoryAsync()).AllAsync(withExpression, GetCancellationToken(cancellationToken));
        }
        /// <summary>
        /// IQueryable.All语法
        /// </summary>
        /// <param name="withExpression"></param>
        /// <param name="whereExpression"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<bool> AllAsync(Expression<Func<TEntity, bool>> withExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // Takes two predicates, withExpression first and whereExpression second, and forwards
            // them in that order. Swapping them at a call site changes the question put to the
            // inner repository.
            return await (await GetDbContextRepositoryAsync()).AllAsync(withExpression, whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 大批量数据插入
        /// </summary>
        /// <param name="entitys">数据库实体列表</param>
        /// <returns></returns>
        public virtual async Task<int> BulkInsertAsync(IEnumerable<TEntity> entitys, CancellationToken cancellationToken = default)
        {
            // Returns an int count from the inner repository. The sequence is forwarded without
            // being enumerated here.
            return await (await GetDbContextRepositoryAsync()).BulkInsertAsync(entitys, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 大批量数据更新/编辑
        /// </summary>
        /// <param name="entitys">数据实体列表</param>
        /// <returns></returns>
        public virtual async Task<int> BulkUpdateAsync(IEnumerable<TEntity> entitys, CancellationToken cancellationToken = default)
        {
            // Bulk update counterpart with the same int result and the same unenumerated
            // forwarding.
            return await (await GetDbContextRepositoryAsync()).BulkUpdateAsync(entitys, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 大批量插入更新数据
        /// </summary>
        /// <param name="entitys">数据实体列表</param>
        /// <returns></returns>
        public virtual async Task<(bool control, int insertCount, int updateCount)> BulkInsertOrUpdateAsync(IEnumerable<TEntity> entitys, CancellationToken cancellationToken = default)
        {
            // The tuple of control, insertCount and updateCount is produced entirely by the inner
            // repository. Callers can deconstruct it, for example as var (ok, inserted, updated).
            return await (await GetDbContextRepositoryAsync()).BulkInsertOrUpdateAsync(entitys, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 跳过指定条数获取实体列表，此方法用在分页中对应Skip方法
        /// </summary>
        /// <param name="skipCount">跳过条数</param>
        /// <param name="maxResultCount">需要获取指定条数</param>
        /// <param name="sorting">排序列</param>
        /// <param name="includeDetails">是否包括非跟踪详细信息</param>
        /// <returns></returns>
        public async Task<List<TEntity>> GetPagedListAsync(int skipCount, int maxResultCount, string sorting, bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            // Skip and take by counts instead of page numbers: for the third page of 20 rows, a
            // caller passes skipCount 40 and maxResultCount 20. includeDetails defaults to false,
            // and the method is not virtual.
            return await (await GetDbContextRepositoryAsync()).GetPagedListAsync(skipCount, maxResultCount, sorting, includeDetails, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条数查询列表
        /// </summary>
        /// <param name="count">获取条数</param>
        /// <param name="orderByExpression"></param>
        /// <param name="orderByDesc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Top-count list: for example, count 10 with x => x.Score and orderByDesc true asks
            // for the ten highest scores.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(count, orderByExpression, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条数查询列表
        /// </summary>
        /// <param name="count">获取条数</param>
        /// <param name="orderByExpressionDictionary"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(int count, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default)
        {
            // Top-count list ordered by several selectors in one dictionary, with no filter.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(count, orderByExpressionDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条数查询列表
        /// </summary>
        /// <param name="count">获取条数</param>
        /// <param name="whereExpression"></param>
        /// <param name="orderByExpression"></param>
        /// <param name="orderByDesc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Top-count list with a filter and a single ordering selector.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(count, whereExpression, orderByExpression, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条数查询列表
        /// </summary>
        /// <param name="count">获取条数</param>
        /// <param name="whereExpression"></param>
        /// <param name="orderByExpressionDictionary"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default)
        {
            // Top-count list with a filter and several ordering selectors.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(count, whereExpression, orderByExpressionDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 跳过指定条数获取实体列表，此方法用在分页中对应Skip方法
        /// </summary>
        /// <param name="skipCount">跳过条数</param>
        /// <param name="count">需要获取指定条数</param>
        /// <param name="orderByExpression"></param>
        /// <param name="orderByDesc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Skip then take with one selector. Consecutive pages line up only if the ordering is
            // deterministic, so a unique key makes the safest selector.
            return await (await GetDbContextRepositoryAsync()).GetSkipListAsync(skipCount, count, orderByExpression, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 跳过指定条数获取实体列表，此方法用在分页中对应Skip方法
        /// </summary>
        /// <param name="skipCount">跳过条数</param>
        /// <param name="count">需要获取指定条数</param>
        /// <param name="orderByExpressionDictionary">联合排序，例：id desc,name asc</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default)
        {
            // Skip then take with several selectors. Ending the dictionary with a unique key keeps
            // ties from shifting rows between pages.
            return await (await GetDbContextRepositoryAsync()).GetSkipListAsync(skipCount, count, orderByExpressionDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 跳过指定条数获取实体列表，此方法用在分页中对应Skip方法
        /// </summary>
        /// <param name="skipCount">跳过条数</param>
        /// <param name="count">需要获取指定条数</param>
        /// <param name="whereExpression"></param>
        /// <param name="orderByExpression"></param>
        /// <param name="orderByDesc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Skip then take with a filter and one selector; skipCount and count are forwarded
            // unchanged.
            return await (await GetDbContextRepositoryAsync()).GetSkipListAsync(skipCount, count, whereExpression, orderByExpression, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 跳过指定条数获取实体列表，此方法用在分页中对应Skip方法
        /// </summary>
        /// <param name="skipCount">跳过条数</param>
        /// <param name="count">需要获取指定条数</param>
        /// <param name="whereExpression"></param>
        /// <param name="orderByExpressionDictionary"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<Expression<Func<TEntity, object>>, bool> orderByExpressionDictionary, CancellationToken cancellationToken = default)
        {
            // Skip then take with a filter and several selectors.
            return await (await GetDbContextRepositoryAsync()).GetSkipListAsync(skipCount, count, whereExpression, orderByExpressionDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条数查询列表
        /// </summary>
        /// <param name="count">获取条数</param>
        /// <param name="orderBySort"></param>
        /// <param name="orderByDesc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(int count, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Top-count list ordered by a text-named column with a direction flag.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(count, orderBySort, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条数查询列表
        /// </summary>
        /// <param name="count">获取条数</param>
        /// <param name="orderBySortDictionary"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(int count, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default)
        {
            // Top-count list ordered by several text-named columns.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(count, orderBySortDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条数查询列表
        /// </summary>
        /// <param name="count">获取条数</param>
        /// <param name="whereExpression"></param>
        /// <param name="orderBySort"></param>
        /// <param name="orderByDesc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Top-count list with a filter and a text-named sort column.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(count, whereExpression, orderBySort, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按指定条数查询列表
        /// </summary>
        /// <param name="count">获取条数</param>
        /// <param name="whereExpression"></param>
        /// <param name="orderBySortDictionary"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default)
        {
            // Top-count list with a filter and several text-named sort columns.
            return await (await GetDbContextRepositoryAsync()).GetListAsync(count, whereExpression, orderBySortDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 跳过指定条数获取实体列表，此方法用在分页中对应Skip方法
        /// </summary>
        /// <param name="skipCount">跳过条数</param>
        /// <param name="count">需要获取指定条数</param>
        /// <param name="orderBySort"></param>
        /// <param name="orderByDesc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Skip then take ordered by a text-named column, with no filter.
            return await (await GetDbContextRepositoryAsync()).GetSkipListAsync(skipCount, count, orderBySort, orderByDesc, GetCancellationToken(cancellationToken));
        }
        /// <summary>
        /// 跳过指定条数获取实体列表，此方法用在分页中对应Skip方法
        /// </summary>
        /// <param name="skipCount">跳过条数</param>
        /// <param name="count">需要获取指定条数</param>
        /// <param name="orderBySortDictionary"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default)
        {
            // Skip then take ordered by several text-named columns, with no filter.
            return await (await GetDbContextRepositoryAsync()).GetSkipListAsync(skipCount, count, orderBySortDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 跳过指定条数获取实体列表，此方法用在分页中对应Skip方法
        /// </summary>
        /// <param name="skipCount">跳过条数</param>
        /// <param name="count">需要获取指定条数</param>
        /// <param name="whereExpression"></param>
        /// <param name="orderBySort"></param>
        /// <param name="orderByDesc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, string orderBySort, bool orderByDesc = false, CancellationToken cancellationToken = default)
        {
            // Skip then take with a filter and a text-named sort column.
            return await (await GetDbContextRepositoryAsync()).GetSkipListAsync(skipCount, count, whereExpression, orderBySort, orderByDesc, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 跳过指定条数获取实体列表，此方法用在分页中对应Skip方法
        /// </summary>
        /// <param name="skipCount">跳过条数</param>
        /// <param name="count">需要获取指定条数</param>
        /// <param name="whereExpression"></param>
        /// <param name="orderBySortDictionary"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetSkipListAsync(int skipCount, int count, Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, bool> orderBySortDictionary, CancellationToken cancellationToken = default)
        {
            // Skip then take with a filter and several text-named sort columns.
            return await (await GetDbContextRepositoryAsync()).GetSkipListAsync(skipCount, count, whereExpression, orderBySortDictionary, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 插入操作
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // With autoSave, this returns the entity from the inner repository, while
            // InsertAsync(insertObj, token) returns a bool. Passing autoSave selects this
            // overload, which is not virtual.
            return await (await GetDbContextRepositoryAsync()).InsertAsync(entity, autoSave, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 插入操作
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        public async Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Batch insert with autoSave and no result. The sequence is forwarded without being
            // enumerated here.
            await (await GetDbContextRepositoryAsync()).InsertManyAsync(entities, autoSave, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 插入实体方法
        /// </summary>
        /// <param name="insertObj">实体</param>
        /// <returns></returns>
        public virtual async Task<bool> InsertAsync(TEntity insertObj, CancellationToken cancellationToken = default)
        {
            // Single insert reporting success as a bool from the inner repository.
            return await (await GetDbContextRepositoryAsync()).InsertAsync(insertObj, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 插入实体List方法
        /// </summary>
        /// <param name="insertObjs">List</param>
        /// <returns></returns>
        public virtual async Task<bool> InsertListAsync(IEnumerable<TEntity> insertObjs, CancellationToken cancellationToken = default)
        {
            // One flag for the whole inserted list.
            return await (await GetDbContextRepositoryAsync()).InsertListAsync(insertObjs, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 插入或更新实体方法
        /// </summary>
        /// <param name="data">要更新的实体,要包含主键值</param>
        /// <returns>bool类型的成功标识</returns>
        public virtual async Task<bool> InsertOrUpdateAsync(TEntity data, CancellationToken cancellationToken = default)
        {
            // Whether the row is inserted or updated is decided by the inner InsertOrUpdateAsync.
            return await (await GetDbContextRepositoryAsync()).InsertOrUpdateAsync(data, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 批量插入或更新实体列表方法(请注意：只会输出一条SQL,将所有符合条件的数据累加后执行1条SQL)
        /// </summary>
        /// <param name="datas">要更新的实体列表</param>
        /// <returns>bool类型的成功标识</returns>
        public virtual async Task<bool> InsertOrUpdateListAsync(IEnumerable<TEntity> datas, CancellationToken cancellationToken = default)
        {
            // Batch insert-or-update with a single flag for all entities.
            return await (await GetDbContextRepositoryAsync()).InsertOrUpdateListAsync(datas, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 插入方法
        /// </summary>
        /// <param name="insertObj">实体注意带主键ID无法插入</param>
        /// <returns>返回自增列</returns>
        public virtual async Task<int> InsertReturnIdentityAsync(TEntity insertObj, CancellationToken cancellationToken = default)
        {
            // Returns the identity as an int. For keys beyond int.MaxValue, 2,147,483,647, use
            // InsertReturnBigIdentityAsync, which returns long.
            return await (await GetDbContextRepositoryAsync()).InsertReturnIdentityAsync(insertObj, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 插入方法
        /// </summary>
        /// <param name="insertObj">实体注意带主键ID无法插入</param>
        /// <returns>返回自增列</returns>
        public virtual async Task<long> InsertReturnBigIdentityAsync(TEntity insertObj, CancellationToken cancellationToken = default)
        {
            // Same insert, with the identity returned as a long.
            return await (await GetDbContextRepositoryAsync()).InsertReturnBigIdentityAsync(insertObj, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 插入方法
        /// </summary>
        /// <param name="insertObj">实体注意带主键ID无法插入</param>
        /// <returns>返回实体</returns>
        public virtual async Task<TEntity> InsertReturnEntityAsync(TEntity insertObj, CancellationToken cancellationToken = default)
        {
            // Returns the entity produced by the inner repository instead of just its key.
            return await (await GetDbContextRepositoryAsync()).InsertReturnEntityAsync(insertObj, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 更新操作
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Update with autoSave that returns the entity. A token in second place selects the
            // bool-returning UpdateAsync instead. Not virtual.
            return await (await GetDbContextRepositoryAsync()).UpdateAsync(entity, autoSave, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 更新操作
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        public async Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Batch update with autoSave and no result.
            await (await GetDbContextRepositoryAsync()).UpdateManyAsync(entities, autoSave, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 更新实体方法
        /// </summary>
        /// <param name="updateObj">要更新的实体</param>
        /// <returns>bool类型的成功标识</returns>
        public virtual async Task<bool> UpdateAsync(TEntity updateObj, CancellationToken cancellationToken = default)
        {
            // Single update reporting success as a bool.
            return await (await GetDbContextRepositoryAsync()).UpdateAsync(updateObj, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 批量更新实体列表方法(请注意：只会输出一条SQL,将所有符合条件的数据累加后执行1条SQL)
        /// </summary>
        /// <param name="updateObjs">要更新的实体列表</param>
        /// <returns>bool类型的成功标识</returns>
        public virtual async Task<bool> UpdateListAsync(IEnumerable<TEntity> updateObjs, CancellationToken cancellationToken = default)
        {
            // One flag for the whole updated list.
            return await (await GetDbContextRepositoryAsync()).UpdateListAsync(updateObjs, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 按条件更新方法
        /// </summary>
        /// <param name="columns">要更新的实体和列</param>
        /// <param name="whereExpression">条件表达式</param>
        /// <returns>bool类型的成功标识</returns>
        public virtual async Task<bool> UpdateAsync(Expression<Func<TEntity, TEntity>> columns, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // Set-based update: columns is an expression that builds the new values, for example x
            // => new Order { Status = 2 }, and whereExpression picks the rows. Both are forwarded
            // untranslated.
            return await (await GetDbContextRepositoryAsync()).UpdateAsync(columns, whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 获取总行数
        /// </summary>
        /// <returns></returns>
        public async Task<long> GetCountAsync(CancellationToken cancellationToken = default)
        {
            // Returns long, unlike CountAsync's int. Not virtual.
            return await (await GetDbContextRepositoryAsync()).GetCountAsync(GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 获取总行数
        /// </summary>
        /// <returns></returns>
        public virtual async Task<int> CountAsync(CancellationToken cancellationToken = default)
        {
            // Counts all rows as an int.
            return await (await GetDbContextRepositoryAsync()).CountAsync(GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 获取总行数
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <returns></returns>
        public virtual async Task<int> CountAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // Filtered int count.
            return await (await GetDbContextRepositoryAsync()).CountAsync(whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 获取总行数(返回long类型，可以统计大量数据)
        /// </summary>
        /// <returns></returns>
        public virtual async Task<long> LongCountAsync(CancellationToken cancellationToken = default)
        {
            // Counts all rows as a long, for tables that may exceed int.MaxValue rows.
            return await (await GetDbContextRepositoryAsync()).LongCountAsync(GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 获取总行数(返回long类型，可以统计大量数据)
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <returns></returns>
        public virtual async Task<long> LongCountAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default)
        {
            // Filtered long count.
            return await (await GetDbContextRepositoryAsync()).LongCountAsync(whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 统计和
        /// </summary>
        /// <param name="keyExpression">统计列</param>
        /// <param name="whereExpression">条件</param>
        /// <returns></returns>
        public virtual async Task<TSumKey> SumAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) where TSumKey : IComparable<TSumKey>, IEquatable<TSumKey>, IComparable, IConvertible
        {
            // The constraints admit non-nullable types such as int, long, decimal and double.
            // Nullable types such as int? implement none of these interfaces, so the key
            // expression must project a non-nullable value.
            return await (await GetDbContextRepositoryAsync()).SumAsync(keyExpression, whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 统计平均数
        /// </summary>
        /// <param name="keyExpression">统计列</param>
        /// <param name="whereExpression">条件</param>
        /// <returns></returns>
        public virtual async Task<TSumKey> AverageAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) where TSumKey : IComparable<TSumKey>, IEquatable<TSumKey>, IComparable, IConvertible
        {
            // The average comes back as TSumKey, the same type as the column. Averaging an int
            // column therefore returns an int rather than a double.
            return await (await GetDbContextRepositoryAsync()).AverageAsync(keyExpression, whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 统计最大值
        /// </summary>
        /// <param name="keyExpression">统计列</param>
        /// <param name="whereExpression">条件</param>
        /// <returns></returns>
        public virtual async Task<TSumKey> MaxAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) where TSumKey : IComparable<TSumKey>, IEquatable<TSumKey>, IComparable, IConvertible
        {
            // Maximum over the filtered rows. The filter is required in this signature, so a
            // caller wanting the whole table passes a predicate such as x => true.
            return await (await GetDbContextRepositoryAsync()).MaxAsync(keyExpression, whereExpression, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 统计最小值
        /// </summary>
        /// <param name="keyExpression">统计列</param>
        /// <param name="whereExpression">条件</param>
        /// <returns></returns>
        public virtual async Task<TSumKey> MinAsync<TSumKey>(Expression<Func<TEntity, TSumKey>> keyExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default) where TSumKey : IComparable<TSumKey>, IEquatable<TSumKey>, IComparable, IConvertible
        {
            // Minimum, with the same required filter and type constraints as MaxAsync.
            return await (await GetDbContextRepositoryAsync()).MinAsync(keyExpression, whereExpression, GetCancellationToken(cancellationToken));
        }
    }
}
