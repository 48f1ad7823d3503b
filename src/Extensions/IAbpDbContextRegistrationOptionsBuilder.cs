/*
 * Extends the common DbContext registration builder with a per-entity hook whose callback
 * configures AbpEntityOptions for one entity type.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.DependencyInjection;

namespace Clarity.Abp.ORMCore.Extensions
{
    public interface IAbpDbContextRegistrationOptionsBuilder : IAbpCommonDbContextRegistrationOptionsBuilder
    {
        void Entity<TEntity>(Action<AbpEntityOptions<TEntity>> optionsAction)
            where TEntity : IEntity;
    }
}
