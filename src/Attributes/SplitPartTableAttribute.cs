/*
 * Marks an entity class for split-table storage, either with a fixed SplitPartType or with a
 * GetSplitPartTableName delegate that builds the table name from the entity type and a field
 * value.
 */
using Clarity.Abp.ORMCore.Enums;

using System;

namespace Clarity.Abp.ORMCore.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class SplitPartTableAttribute : Attribute
    {
        public SplitPartType SplitType { get; private set; }
        public GetSplitPartTableName CustomSplitTableService { get; set; }

        public SplitPartTableAttribute(SplitPartType splitType)
        {
            SplitType = splitType;
        }

        public SplitPartTableAttribute(SplitPartType splitType, GetSplitPartTableName customSplitTableService)
        {
            // When a delegate is passed, SplitType is set to _Custom and the splitType argument is
            // not stored.
            SplitType = SplitPartType._Custom;
            CustomSplitTableService = customSplitTableService;
        }
    }

    public delegate string GetSplitPartTableName(Type entityType, object fieldValue);
}
