/*
 * Maps one entity type to a table through the model-level OnModelCreating, which opens the
 * entity's builder and runs four steps in fixed order: table name, conventions, the subclass's
 * builder-level hook, then object extension mappings. The keyed variant also sets up Id as primary
 * key, unique index and required column before the hook. Table naming, tenant prefixing and the
 * Unicode flag come from the static DbContextHelper.
 */
using Clarity.Abp.ORMCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Clarity.Abp.ORMCore;

public abstract class DbAggregateRootConfiguration<TEntity> : AggregateRoot, IDbEntityConfiguration<TEntity>
            where TEntity : class
{
    /// <summary>
    /// Entity-specific mapping goes here; it runs after ConfigureByConvention, so fluent calls made
    /// here replace what conventions set for the same property.
    /// </summary>
    public abstract void OnModelCreating(EntityTypeBuilder<TEntity> builder, ICurrentTenant currentTenant);

    protected DbAggregateRootConfiguration()
    {

    }

    public virtual string GetEntityDbTableName(ICurrentTenant currentTenant)
    {
        // Override to rename only this entity's table; the default applies the shared prefix,
        // tenant and underscore rules.
        return DbContextHelper.GetEntityTypeTableName<TEntity>(Volo.Abp.Data.AbpCommonDbProperties.DbTablePrefix, currentTenant);
    }

    public virtual void OnModelCreating(ModelBuilder modelBuilder, ICurrentTenant currentTenant)
    {
        modelBuilder.Entity<TEntity>(
            b =>
            {
                b.ToTable(GetEntityDbTableName(currentTenant));

                b.ConfigureByConvention();

                // Because b is an EntityTypeBuilder, this binds to the abstract overload above,
                // not back to this method.
                OnModelCreating(b, currentTenant);

                b.ApplyObjectExtensionMappings();
            }
        );
    }

}

public abstract class DbAggregateRootConfiguration<TEntity, TKey> : AggregateRoot<TKey>, IDbEntityConfiguration<TEntity>
            where TEntity : class, IEntity<TKey>
{
    public abstract void OnModelCreating(EntityTypeBuilder<TEntity> builder, ICurrentTenant currentTenant);

    protected DbAggregateRootConfiguration()
    {

    }

    protected DbAggregateRootConfiguration(TKey id)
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

                // Set before the hook, so a subclass can still change the key or the Id column.
                b.HasKey(m => m.Id);
                b.HasIndex(m => m.Id).IsUnique();
                b.Property(m => m.Id).IsUnicode(DbContextHelper.IsUnicode).IsRequired();

                OnModelCreating(b, currentTenant);

                b.ApplyObjectExtensionMappings();
            }
        );
    }
}
