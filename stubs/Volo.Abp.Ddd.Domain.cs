// Stand-in for the ABP package Volo.Abp.Ddd.Domain, which no registry here serves.
// Own code written from this project's callers: the module, entity and aggregate root bases, and the
// repository interfaces with the members that the project's repositories forward.
using System.Linq.Expressions;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;

namespace Volo.Abp.Domain
{
    /// <summary>
    /// Module of the stand-ins: its assembly's services register by ABP's conventions.
    /// </summary>
    public class AbpDddDomainModule : AbpModule
    {
    }
}

namespace Volo.Abp.DependencyInjection
{
    /// <summary>
    /// Empty in this stub; ABP's builder declares the repository registration methods, such as
    /// AddDefaultRepositories.
    /// </summary>
    public interface IAbpCommonDbContextRegistrationOptionsBuilder
    {
    }
}

namespace Volo.Abp.Domain.Entities
{
    public interface IEntity
    {
        object[] GetKeys();
    }

    public interface IEntity<TKey> : IEntity
    {
        TKey Id { get; }
    }

    /// <summary>
    /// Empty here; ABP's AbpEntityOptions carries DefaultWithDetailsFunc, the default include that
    /// WithDetails applies.
    /// </summary>
    public class AbpEntityOptions<TEntity> where TEntity : IEntity
    {
    }

    /// <summary>
    /// ABP's BasicAggregateRoot derives from Entity and carries the local and distributed domain
    /// event lists; this stub has only the abstract GetKeys.
    /// </summary>
    public abstract class BasicAggregateRoot : IEntity
    {
        public abstract object[] GetKeys();
    }

    public abstract class BasicAggregateRoot<TKey> : BasicAggregateRoot, IEntity<TKey>
    {
        public virtual TKey Id { get; protected set; }

        protected BasicAggregateRoot()
        {
        }

        protected BasicAggregateRoot(TKey id)
        {
            Id = id;
        }

        public override object[] GetKeys() => new object[] { Id };
    }

    /// <summary>
    /// Unlike ABP's AggregateRoot, this one implements neither IHasExtraProperties nor
    /// IHasConcurrencyStamp.
    /// </summary>
    public abstract class AggregateRoot : BasicAggregateRoot
    {
        public virtual string ConcurrencyStamp { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// A plain Dictionary here, where ABP uses ExtraPropertyDictionary.
        /// </summary>
        public virtual Dictionary<string, object> ExtraProperties { get; protected set; } = new();
    }

    public abstract class AggregateRoot<TKey> : BasicAggregateRoot<TKey>
    {
        public virtual string ConcurrencyStamp { get; set; } = Guid.NewGuid().ToString("N");

        public virtual Dictionary<string, object> ExtraProperties { get; protected set; } = new();

        protected AggregateRoot()
        {
        }

        protected AggregateRoot(TKey id) : base(id)
        {
        }
    }
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    public abstract class CreationAuditedAggregateRoot : AggregateRoot
    {
        public virtual DateTime CreationTime { get; protected set; }

        public virtual Guid? CreatorId { get; protected set; }
    }

    public abstract class CreationAuditedAggregateRoot<TKey> : AggregateRoot<TKey>
    {
        public virtual DateTime CreationTime { get; protected set; }

        public virtual Guid? CreatorId { get; protected set; }

        protected CreationAuditedAggregateRoot()
        {
        }

        protected CreationAuditedAggregateRoot(TKey id) : base(id)
        {
        }
    }

    public abstract class AuditedAggregateRoot : CreationAuditedAggregateRoot
    {
        public virtual DateTime? LastModificationTime { get; set; }

        public virtual Guid? LastModifierId { get; set; }
    }

    public abstract class AuditedAggregateRoot<TKey> : CreationAuditedAggregateRoot<TKey>
    {
        public virtual DateTime? LastModificationTime { get; set; }

        public virtual Guid? LastModifierId { get; set; }

        protected AuditedAggregateRoot()
        {
        }

        protected AuditedAggregateRoot(TKey id) : base(id)
        {
        }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository
    {
        bool? IsChangeTrackingEnabled { get; }
    }

    public interface IRepository<TEntity> : IRepository where TEntity : class, IEntity
    {
        Task<IQueryable<TEntity>> GetQueryableAsync();

        IQueryable<TEntity> WithDetails();

        IQueryable<TEntity> WithDetails(params Expression<Func<TEntity, object>>[] propertySelectors);

        Task<IQueryable<TEntity>> WithDetailsAsync();

        Task<IQueryable<TEntity>> WithDetailsAsync(params Expression<Func<TEntity, object>>[] propertySelectors);

        Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default);

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default);

        Task<List<TEntity>> GetPagedListAsync(int skipCount, int maxResultCount, string sorting, bool includeDetails = false, CancellationToken cancellationToken = default);

        Task<long> GetCountAsync(CancellationToken cancellationToken = default);

        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteDirectAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);
    }

    public interface IRepository<TEntity, TKey> : IRepository<TEntity> where TEntity : class, IEntity<TKey>
    {
        Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<TEntity> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task DeleteAsync(TKey id, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteManyAsync(IEnumerable<TKey> ids, bool autoSave = false, CancellationToken cancellationToken = default);
    }
}
