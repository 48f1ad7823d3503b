using System.Linq.Expressions;
using JetBrains.Annotations;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Clarity.Abp.ORMCore.Repositories.Internal;

public interface IRepository_Update<TEntity> : IRepository<TEntity> where TEntity : class, IEntity, new()
{
	Task<bool> UpdateAsync([NotNull] TEntity entity, CancellationToken cancellationToken = default);

	Task<bool> UpdateListAsync([NotNull] IEnumerable<TEntity> entities, CancellationToken cancellationToken = default);

	/// <summary>
	/// columns builds the new field values, applied to every row matching whereExpression.
	/// </summary>
	Task<bool> UpdateAsync(Expression<Func<TEntity,TEntity>> columns, Expression<Func<TEntity, bool>> whereExpression, CancellationToken cancellationToken = default);
}
