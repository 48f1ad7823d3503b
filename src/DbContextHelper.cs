/*
 * Holds process-wide mapping settings plus the naming and discovery helpers the configuration
 * classes use. Table names come from the entity type or its DataTableNameAttribute, optionally in
 * underscore form, then get the shared prefix and, for a named non-default tenant, the tenant
 * name. Index names combine table and property names and are hashed when too long. Reflection
 * helpers list a DbContext's entity types and find concrete configuration classes in ABP module
 * assemblies. The static fields are read while models are built, so they take effect only for
 * models built after they are set.
 */
using Clarity.Abp.ORMCore.Attributes;
using Clarity.Abp.ORMCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Reflection;

namespace Clarity.Abp.ORMCore;

public static class DbContextHelper
{
    public static int ConcurrencyStampMaxLength = 40;

    /// <summary>
    /// Read by the keyed configuration classes for the Id column.
    /// </summary>
    public static bool IsUnicode = true;

    public static string ColumnType_LimitText = "";

    public static string ColumnType_LongText = null;

    public static DateTime ColumnType_DateTime = DateTime.MinValue.AddYears(1899);

    public static DateTime Now => DateTime.Now.AssignTimeZoneDateTime(ClarityAbpORMCoreConsts.ChinaStandardTime, null);

    /// <summary>
    /// Turns on underscore conversion in GetEntityTypeTableName and GetColumnName; names already
    /// containing an underscore are left alone.
    /// </summary>
    public static bool EnableUnderLine = false;

    public static string GetIndexName(string tabelName, IMutableIndex index)
    {
        // Example: table Orders with an index on CustomerId and CreatedTime gives
        // IX_Orders_CustomerId_CreatedTime, exactly 32 characters, so it is kept; one more
        // character switches to the hash form.
        var result = $"IX_{tabelName}_" + string.Join("_", index?.Properties.Select(x => x.Name));
        // 如果名称过长则转换成不重复的HASH码
        if (result.Length > 32)
        {
            try
            {
                byte[] sourceBytes = Encoding.UTF8.GetBytes(result ?? "");
                using (MD5 md5Hash = MD5.Create())
                {
                    byte[] hashBytes = md5Hash.ComputeHash(sourceBytes);
                    // The result is IX_ plus 32 hex digits, 35 characters, and the same input
                    // always gives the same name. If hashing throws, the unhashed name is
                    // returned.
                    result = "IX_" + BitConverter.ToString(hashBytes).Replace("-", "");
                }
            }
            catch 
            {
            }
        }

        return result;
    }

    public static string GetEntityTypeTableName<TEntity>(string dbTablePrefix, ICurrentTenant currentTenant)
    {
        return GetEntityTypeTableName(typeof(TEntity), dbTablePrefix, currentTenant);
    }

    public static string GetEntityTypeTableName(Type entityType, string dbTablePrefix, ICurrentTenant currentTenant)
    {
        var sp_name = entityType.Name;
             
        var Split_Op = entityType.GetCustomAttribute<SplitPartTableAttribute>();
        var Table = entityType.GetCustomAttribute<DataTableNameAttribute>();
        if (Table != null)
        {
            sp_name = Table.TableName;
        }

        // Example with EnableUnderLine on: OrderItem becomes order_item, while Order_Item stays as
        // is.
        if (EnableUnderLine&& !sp_name.Contains('_'))
        {
            sp_name = ToUnderLine(sp_name);
        }

        // A null tenant takes this branch, because the null-conditional gives a null name. The
        // default tenant id also counts as no tenant even when it has a name.
        if (string.IsNullOrWhiteSpace(currentTenant?.Name) || currentTenant.Id.Equals(ClarityAbpORMCoreConsts.DefaultTenantId))
        {
            var dd = new AbpModelBuilderConfigurationOptions(dbTablePrefix, null);
            return dd.TablePrefix + sp_name;
        }
        else
        {
            // Example: tenant acme, prefix App, entity OrderItem with underscores on gives
            // acme_Apporder_item.
            var tt = new AbpModelBuilderConfigurationOptions(currentTenant?.Name + "_" + dbTablePrefix, null);
            return tt.TablePrefix + sp_name;
        }
    }

    public static string GetColumnName(string columnName, bool isIgnore)
    {
        // isIgnore lets a caller keep a column name as given even when underscore conversion is
        // on.
        if (EnableUnderLine && (!isIgnore) && !columnName.Contains('_'))
        {
            return ToUnderLine(columnName) ?? columnName;
        }

        return columnName;
    }

    public static string ToUnderLine(string str, bool isToUpper = false)
    {
        if (str == null || str.Contains("_"))
        {
            return str;
        }

        if (isToUpper)
        {

            // An underscore goes before every uppercase letter except the first, so consecutive
            // capitals split one by one: HTTPCode becomes H_T_T_P_CODE here.
            return string.Concat(str.Select((x, i) => (i > 0 && char.IsUpper(x)) ? "_" + x : x.ToString())).ToUpper();
        }
        else
        { 
        return string.Concat(str.Select((x, i) => (i > 0 && char.IsUpper(x)) ? "_" + x : x.ToString())).ToLower();
        }
    }

    public static IEnumerable<Type> GetEntityTypes(Type dbContextType)
    {
        // Only public instance DbSet properties count, and only when the element type implements
        // IEntity; other properties on the context are skipped.
        return
            from property in dbContextType.GetTypeInfo().GetProperties(BindingFlags.Instance | BindingFlags.Public) where ReflectionHelper.IsAssignableToGenericType(property.PropertyType, typeof(DbSet<>)) && typeof(IEntity).IsAssignableFrom(property.PropertyType.GenericTypeArguments[0]) select property.PropertyType.GenericTypeArguments[0];
    }

    public static List<Type> GetDbContextEntityConfigurationTypes(this IServiceProvider serviceProvider)
    {
        // Keeps only concrete, non-generic classes, so the abstract generic base configurations
        // are never returned. Without an IModuleContainer the result is an empty list, and a type
        // is listed once per module whose assembly contains it.
        return serviceProvider.GetService<IModuleContainer>()?.Modules?.SelectMany(m => m.Assembly.GetTypes())?.Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericType && !t.IsInterface)?.Where(t => typeof(IDbEntityConfiguration).IsAssignableFrom(t))?.ToList() ?? new List<Type>();
    }
}
