/*
 * Per-entity configuration contract that supplies the entity's table name and its model mapping,
 * both given the current tenant so the result may depend on it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Volo.Abp.MultiTenancy;

namespace Clarity.Abp.ORMCore
{
    /// <summary>
    /// 实体配置
    /// </summary>
    public interface IDbEntityConfiguration
    {
        /// <summary>
        /// 获取实体的数据表名
        /// </summary>
        string GetEntityDbTableName(ICurrentTenant currentTenant);

        void OnModelCreating(ModelBuilder modelBuilder, ICurrentTenant currentTenant);
    }

    /// <summary>
    /// 实体配置
    /// </summary>
    public interface IDbEntityConfiguration<TEntity> : IDbEntityConfiguration where TEntity : class
    {
        /// <summary>
        /// Typed form that gets an EntityTypeBuilder for TEntity instead of the whole ModelBuilder.
        /// </summary>
        void OnModelCreating(EntityTypeBuilder<TEntity> builder, ICurrentTenant currentTenant);
    }
}
