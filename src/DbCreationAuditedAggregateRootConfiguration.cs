/*
 * Gives entities on ABP's creation-audited aggregate root the standard mapping flow: the
 * model-level OnModelCreating sets the table name, applies conventions, runs the subclass hook and
 * then object extension mappings, in that order. Only the key-less variant is defined, so this
 * class configures no Id key.
 */
using Clarity.Abp.ORMCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Clarity.Abp.ORMCore;

public abstract class DbCreationAuditedAggregateRootConfiguration<TEntity> : CreationAuditedAggregateRoot, IDbEntityConfiguration<TEntity>
            where TEntity : class
{
    public abstract void OnModelCreating(EntityTypeBuilder<TEntity> builder, ICurrentTenant currentTenant);

    protected DbCreationAuditedAggregateRootConfiguration()
    {

    }

    public virtual string GetEntityDbTableName(ICurrentTenant currentTenant)
    {
        return DbContextHelper.GetEntityTypeTableName<TEntity>(Volo.Abp.Data.AbpCommonDbProperties.DbTablePrefix, currentTenant);
    }

    public virtual void OnModelCreating(ModelBuilder modelBuilder, ICurrentTenant currentTenant)
    {
        modelBuilder.Entity<TEntity>(
            b =>
            {
                b.ToTable(GetEntityDbTableName(currentTenant));

                b.ConfigureByConvention();

                // Resolves to the abstract EntityTypeBuilder overload, where the subclass adds its
                // own mapping.
                OnModelCreating(b, currentTenant);

                b.ApplyObjectExtensionMappings();
            }
        );
    }

}
