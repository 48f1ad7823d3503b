/*
 * Declares an asynchronous, cancellable repository contract on top of ABP's IRepository, adding
 * single-entity lookups by id or by predicate, plus existence and all-match checks. The keyed
 * interface extends both this contract and ABP's keyed repository, and overloads the id lookups
 * with the entity's own key type. The base interface is partial, so its members may be declared
 * across several files.
 */
using System.Linq.Expressions;
using JetBrains.Annotations;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Clarity.Abp.ORMCore.Repositories.Internal;

public partial interface IRepository_Single<TEntity> : IRepository<TEntity> where TEntity : class, IEntity, new()
{
	/// <summary>
	/// The id is typed as object, so callers who don't know the entity's key type can still look it
	/// up.
	/// </summary>
	Task<TEntity> FindByIdAsync([NotNull] object id, CancellationToken cancellationToken = default);
	
	Task<TEntity> GetByIdAsync([NotNull] object id, CancellationToken cancellationToken = default);

	Task<TEntity> FindAsync([NotNull] Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default);

	Task<TEntity> GetAsync([NotNull] Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default);

	Task<bool> AnyAsync(CancellationToken cancellationToken = default);

	Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default);

	Task<bool> AllAsync(Expression<Func<TEntity, bool>> withExpression, CancellationToken cancellationToken = default);

	Task<bool> AllAsync(Expression<Func<TEntity, bool>> withExpression, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default);
}

/// <summary>
/// The IEntity&lt;TKey&gt; constraint ties TKey to the entity's key, and new() requires TEntity to
/// have a public parameterless constructor.
/// </summary>
public interface IRepository_Single<TEntity, TKey> : IRepository_Single<TEntity>, IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>, new()
{
	/// <summary>
	/// A TKey argument binds to this overload rather than the inherited object one, because an
	/// exact type match wins overload resolution.
	/// </summary>
	Task<TEntity> FindByIdAsync([NotNull] TKey id, CancellationToken cancellationToken = default);

	Task<TEntity> GetByIdAsync([NotNull] TKey id, CancellationToken cancellationToken = default);
}
