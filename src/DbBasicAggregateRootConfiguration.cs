/*
 * Gives entities on ABP's basic aggregate roots the standard mapping flow: the model-level
 * OnModelCreating names the table, applies conventions, hands the builder to the subclass's
 * abstract hook and then applies object extension mappings. The keyed variant also declares Id as
 * primary key with a unique index and a required column, configured before the hook.
 */
using Clarity.Abp.ORMCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Clarity.Abp.ORMCore;

public abstract class DbBasicAggregateRootConfiguration<TEntity> : BasicAggregateRoot, IDbEntityConfiguration<TEntity>
            where TEntity : class
{
    /// <summary>
    /// Receives the same builder the outer lambda opened; settings here follow conventions and
    /// precede extension mappings.
    /// </summary>
    public abstract void OnModelCreating(EntityTypeBuilder<TEntity> builder, ICurrentTenant currentTenant);

    protected DbBasicAggregateRootConfiguration()
    {

    }

    public virtual string GetEntityDbTableName(ICurrentTenant currentTenant)
    {
        // Shared naming logic in DbContextHelper decides prefix, tenant part and underscore form.
        return DbContextHelper.GetEntityTypeTableName<TEntity>(Volo.Abp.Data.AbpCommonDbProperties.DbTablePrefix, currentTenant);
    }

    public virtual void OnModelCreating(ModelBuilder modelBuilder, ICurrentTenant currentTenant)
    {
        modelBuilder.Entity<TEntity>(
            b =>
            {
                b.ToTable(GetEntityDbTableName(currentTenant));

                b.ConfigureByConvention();

                // Resolves to the abstract EntityTypeBuilder overload, not a recursive call into
                // this method.
                OnModelCreating(b, currentTenant);

                b.ApplyObjectExtensionMappings();
            }
        );
    }
}

public abstract class DbBasicAggregateRootConfiguration<TEntity, TKey> : BasicAggregateRoot<TKey>, IDbEntityConfiguration<TEntity>
            where TEntity : class, IEntity<TKey>
{
    public abstract void OnModelCreating(EntityTypeBuilder<TEntity> builder, ICurrentTenant currentTenant);

    protected DbBasicAggregateRootConfiguration()
    {

    }

    protected DbBasicAggregateRootConfiguration(TKey id)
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

                // Key and unique index on Id are set before the subclass hook, which may still
                // adjust them.
                b.HasKey(m => m.Id);
                b.HasIndex(m => m.Id).IsUnique();
                b.Property(m => m.Id).IsUnicode(DbContextHelper.IsUnicode).IsRequired();

                OnModelCreating(b, currentTenant);

                b.ApplyObjectExtensionMappings();
            }
        );
    }
}
