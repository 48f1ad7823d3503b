/*
 * Provides keyed entity operations (lookups, deletes and the other repository interfaces it lists)
 * by forwarding each call to one IDbRepository obtained from the database context. The inner
 * repository is created lazily, on the first call that needs it, through the base class's
 * GetDbContextAsync and the context's GetDbRepository. It is then cached in a field, and writes to
 * that field are guarded by a lock on the instance. Every delete and lookup method first awaits
 * GetDbContextRepositoryAsync, then passes its arguments on unchanged along with the token from
 * GetCancellationToken. Dispose releases the cached repository and clears it, so a later call
 * builds a new one.
 */
using Clarity.Abp.ORMCore.DbRepositories;
using Clarity.Abp.ORMCore.Repositories.Internal;
using Volo.Abp.Domain.Repositories;

namespace Clarity.Abp.ORMCore.Repositories
{
    /// <summary>
    /// Adds the key type to the base repository; TEntity must be a class with a parameterless
    /// constructor that implements IEntity&lt;TKey&gt;, the same type pair used to request the
    /// inner repository.
    /// </summary>
    public class EntityRepositoryBase<TDbContext, TEntity, TKey> : EntityRepositoryBase<TDbContext, TEntity>, 
        IEntityRepository<TEntity, TKey>, 
        IRepository_Single<TEntity, TKey>, 
        IRepository_Math<TEntity, TKey>, 
        IRepository_List<TEntity, TKey>, 
        IRepository_CountList<TEntity, TKey>, 
        IRepository_PageList<TEntity, TKey>, 
        IRepository_Bulk<TEntity, TKey>, 
        IRepository_Insert<TEntity, TKey>, 
        IRepository_Update<TEntity, TKey>, 
        IRepository_Delete<TEntity, TKey>
    where TDbContext : IDatabaseContext
    where TEntity : class, Volo.Abp.Domain.Entities.IEntity<TKey>, new()
    {
        /// <summary>
        /// Only passes the provider to the base; the inner repository is not created here.
        /// </summary>
        public EntityRepositoryBase(IDatabaseContextProvider dbContextProvider) : base(dbContextProvider)
        {
        }

        /// <summary>
        /// Null until the first GetDbContextRepositoryAsync call and again after Dispose; it is
        /// read outside the lock but written only inside it.
        /// </summary>
        private IDbRepository<TEntity, TKey>? dbContextRepository = null;

        protected IDbRepository<TEntity, TKey> GetDbContextRepository()
        {
            // This blocks the calling thread until the context is available, outside the lock,
            // and rethrows the lookup's own exception.
            return GetDbContextRepositoryAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The asynchronous calls come here: the context is awaited, so no thread blocks on it, and
        /// only the assignment runs under the lock.
        /// </summary>
        protected new async Task<IDbRepository<TEntity, TKey>> GetDbContextRepositoryAsync()
        {
            // Fast path: once the field is set, no context lookup and no lock are needed.
            if (dbContextRepository == null)
            {
                // The context is awaited before the lock is taken because C# does not allow await
                // inside a lock statement, so two concurrent first calls may both fetch the
                // context.
                var dbContext = await GetDbContextAsync();
                lock (this)
                {
                    // Rechecked under the lock so that when two first calls race, only the first
                    // one to enter assigns, and the other returns that same repository.
                    if (dbContextRepository == null)
                    {
                        // The repository is built once per instance and reused by every method below.
                        dbContextRepository = dbContext.GetDbRepository<TEntity, TKey>();
                    }
                }
            }

            return dbContextRepository;
        }

        #region override Repository methods

        /// <summary>
        /// The base is disposed first, then the cached repository is disposed and cleared under the
        /// same lock the getter assigns under; any later call rebuilds it through
        /// GetDbContextRepositoryAsync.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            lock (this)
            {
                dbContextRepository?.Dispose();
                dbContextRepository = null;
            }
        }

        #endregion


        #region IRepository_Delete

        /// <summary>
        /// Returns no result; autoSave is handed to the inner DeleteAsync as is, so whether the
        /// change is saved immediately is decided there.
        /// </summary>
        public virtual async Task DeleteAsync(
            TKey id,
            bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            await (await GetDbContextRepositoryAsync()).DeleteAsync(id, autoSave, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// The whole id sequence goes to the inner repository in one call, even when it is empty.
        /// </summary>
        public virtual async Task DeleteManyAsync(
            IEnumerable<TKey> ids,
            bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            await (await GetDbContextRepositoryAsync()).DeleteManyAsync(ids, autoSave, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// Unlike DeleteAsync, this passes back the inner repository's bool result.
        /// </summary>
        public virtual async Task<bool> DeleteByIdAsync(TKey id, CancellationToken cancellationToken = default)
        {
            return await (await GetDbContextRepositoryAsync()).DeleteByIdAsync(id, GetCancellationToken(cancellationToken));
        }

        public virtual async Task<bool> DeleteByIdsAsync(IEnumerable<TKey> ids, CancellationToken cancellationToken = default)
        {
            return await (await GetDbContextRepositoryAsync()).DeleteByIdsAsync(ids, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 真实删除
        /// 可重写  改变默认的行为
        /// </summary>
        /// <param name="id"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteRealByIdAsync(TKey id, CancellationToken cancellationToken = default)
        {
            // Calls a separate inner method from DeleteByIdAsync, so the two kinds of removal stay
            // distinct down to the inner repository.
            return await (await GetDbContextRepositoryAsync()).DeleteRealByIdAsync(id, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// 真实删除
        /// 可重写  改变默认的行为
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteRealByIdsAsync(IEnumerable<TKey> ids, CancellationToken cancellationToken = default)
        {
            return await (await GetDbContextRepositoryAsync()).DeleteRealByIdsAsync(ids, GetCancellationToken(cancellationToken));
        }


        #endregion

        #region IRepository_Query

        /// <summary>
        /// includeDetails defaults to true here, so callers get details unless they pass false.
        /// </summary>
        public virtual async Task<TEntity?> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            return await (await GetDbContextRepositoryAsync()).FindAsync(id, includeDetails, GetCancellationToken(cancellationToken));
        }

        public virtual async Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            return await (await GetDbContextRepositoryAsync()).GetAsync(id, includeDetails, GetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// FindByIdAsync and GetByIdAsync take no includeDetails flag, and both are declared to
        /// return a nullable entity.
        /// </summary>
        public virtual async Task<TEntity?> FindByIdAsync(TKey id, CancellationToken cancellationToken = default)
        {
            return await (await GetDbContextRepositoryAsync()).FindByIdAsync(id, GetCancellationToken(cancellationToken));
        }

        public virtual async Task<TEntity?> GetByIdAsync(TKey id, CancellationToken cancellationToken = default)
        {
            return await (await GetDbContextRepositoryAsync()).GetByIdAsync(id, GetCancellationToken(cancellationToken));
        }

        #endregion
    }
}
