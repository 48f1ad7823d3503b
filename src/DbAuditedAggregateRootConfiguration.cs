/*
 * Gives entities on ABP's audited aggregate roots the same mapping flow: the model-level
 * OnModelCreating names the table, applies conventions, calls the subclass's builder-level hook
 * and finally applies object extension mappings. The keyed variant fixes Id as key, unique index
 * and required column between conventions and the hook, reading the Unicode flag from
 * DbContextHelper.
 */
using Clarity.Abp.ORMCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Clarity.Abp.ORMCore;

public abstract class DbAuditedAggregateRootConfiguration<TEntity> : AuditedAggregateRoot, IDbEntityConfiguration<TEntity>
            where TEntity : class
{
    /// <summary>
    /// Called from inside the entity builder lambda, so the subclass only adds entity-specific
    /// mapping on top of what conventions produced.
    /// </summary>
    public abstract void OnModelCreating(EntityTypeBuilder<TEntity> builder, ICurrentTenant currentTenant);

    protected DbAuditedAggregateRootConfiguration()
    {

    }

    public virtual string GetEntityDbTableName(ICurrentTenant currentTenant)
    {
        // The name comes from TEntity's own type and attributes, not from this configuration
        // class.
        return DbContextHelper.GetEntityTypeTableName<TEntity>(Volo.Abp.Data.AbpCommonDbProperties.DbTablePrefix, currentTenant);
    }

    public virtual void OnModelCreating(ModelBuilder modelBuilder, ICurrentTenant currentTenant)
    {
        modelBuilder.Entity<TEntity>(
            b =>
            {
                b.ToTable(GetEntityDbTableName(currentTenant));

                // Conventions run before the subclass hook so that explicit settings in the hook
                // win over them.
                b.ConfigureByConvention();

                OnModelCreating(b, currentTenant);

                // Extension mappings come last, after the entity's own properties are configured.
                b.ApplyObjectExtensionMappings();
            }
        );
    }

}

public abstract class DbAuditedAggregateRootConfiguration<TEntity, TKey> : AuditedAggregateRoot<TKey>, IDbEntityConfiguration<TEntity>
            where TEntity : class, IEntity<TKey>
{
    public abstract void OnModelCreating(EntityTypeBuilder<TEntity> builder, ICurrentTenant currentTenant);

    protected DbAuditedAggregateRootConfiguration()
    {

    }

    protected DbAuditedAggregateRootConfiguration(TKey id)
        : base(id)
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

                b.HasKey(m => m.Id);
                b.HasIndex(m => m.Id).IsUnique();
                // IsUnicode is read from the static DbContextHelper field when the model is built,
                // so changing it later has no effect on an already built model.
                b.Property(m => m.Id).IsUnicode(DbContextHelper.IsUnicode).IsRequired();

                OnModelCreating(b, currentTenant);

                b.ApplyObjectExtensionMappings();
            }
        );
    }
}
