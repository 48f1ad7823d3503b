/*
 * Model-building conventions applied to one entity type at a time. ConfigureByConvention renames
 * columns, marks the concurrency stamp, adds a soft-delete query filter and sets the table
 * comment. ApplyObjectExtensionMappings maps an ExtraProperties dictionary to one JSON text
 * column. Both methods read the entity's CLR type by reflection. The private JSON helpers serve
 * both the value converter and the change-tracking comparer, so stored text and snapshots follow
 * the same rules.
 */
using Clarity.Abp.ORMCore.Attributes;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using Volo.Abp;

namespace Clarity.Abp.ORMCore.Extensions
{
    /// <summary>
    /// 实体映射约定
    /// </summary>
    public static class EntityTypeBuilderExtensions
    {
        /// <summary>
        /// Names every column through <see cref="DbContextHelper.GetColumnName"/>, makes
        /// ConcurrencyStamp a concurrency token, filters logically deleted rows out of queries and
        /// takes the table comment from <see cref="DataTableNameAttribute.TableDescription"/>.
        /// </summary>
        public static void ConfigureByConvention(this EntityTypeBuilder b)
        {
            var clrType = b.Metadata.ClrType;
            // Only properties already in the model at this point are renamed; properties added
            // later need their own column name, as ExtraProperties gets below.
            foreach (var property in b.Metadata.GetProperties())
            {
                property.SetColumnName(DbContextHelper.GetColumnName(property.Name, false));
            }

            if (clrType.GetProperty("ConcurrencyStamp") != null)
            {
                b.Property("ConcurrencyStamp").IsConcurrencyToken().HasMaxLength(DbContextHelper.ConcurrencyStampMaxLength);
            }

            if (typeof(ISoftDelete).IsAssignableFrom(clrType))
            {
                // Builds e => !EF.Property<bool>(e, "IsDeleted"), so queries skip rows whose
                // IsDeleted is true unless query filters are ignored.
                var entity = Expression.Parameter(clrType, "e");
                var isDeleted = Expression.Call(typeof(EF), nameof(EF.Property), new[] { typeof(bool) }, entity, Expression.Constant(nameof(ISoftDelete.IsDeleted)));
                b.HasQueryFilter(Expression.Lambda(Expression.Not(isDeleted), entity));
            }

            var tableDescription = clrType.GetCustomAttribute<DataTableNameAttribute>()?.TableDescription;
            if (tableDescription != null)
            {
                b.Metadata.SetComment(tableDescription);
            }
        }

        /// <summary>
        /// Stores an entity's ExtraProperties as one JSON text column.
        /// </summary>
        public static void ApplyObjectExtensionMappings(this EntityTypeBuilder b)
        {
            const string name = "ExtraProperties";
            // The property type must be exactly Dictionary<string, object>; a missing property or
            // any other type leaves the entity unmapped here.
            if (b.Metadata.ClrType.GetProperty(name)?.PropertyType != typeof(Dictionary<string, object>))
            {
                return;
            }

            // The comparer compares and hashes by JSON text and snapshots by a
            // serialize-deserialize round trip, so edits made in place to the dictionary are
            // detected on save.
            b.Property<Dictionary<string, object>>(name)
                .HasColumnName(DbContextHelper.GetColumnName(name, false))
                .HasConversion(
                    d => ToJson(d),
                    s => FromJson(s),
                    new ValueComparer<Dictionary<string, object>>(
                        (x, y) => ToJson(x) == ToJson(y),
                        d => ToJson(d).GetHashCode(),
                        d => FromJson(ToJson(d))));
        }

        /// <summary>
        /// A null dictionary is written as "{}"; null options means serializer defaults.
        /// </summary>
        private static string ToJson(Dictionary<string, object> value) => JsonSerializer.Serialize(value ?? new Dictionary<string, object>(), (JsonSerializerOptions)null);

        private static Dictionary<string, object> FromJson(string json)
        {
            // Null or empty column text reads back as an empty dictionary.
            var elements = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(string.IsNullOrEmpty(json) ? "{}" : json, (JsonSerializerOptions)null);
            // Integral numbers within Int64 become long, others double (3 gives 3L, 2.5 gives
            // 2.5); objects and arrays come back as their raw JSON text in a string.
            return elements.ToDictionary(x => x.Key, x => (object)(x.Value.ValueKind switch
            {
                JsonValueKind.String => x.Value.GetString(),
                JsonValueKind.Number => x.Value.TryGetInt64(out var l) ? (object)l : x.Value.GetDouble(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                _ => x.Value.GetRawText(),
            }));
        }
    }
}
