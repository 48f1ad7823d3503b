using System;

namespace Clarity.Abp.ORMCore.Attributes
{
    /// <summary>
    /// Applies to entity classes and is inherited, so a subclass without its own attribute uses its
    /// base class's table settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class DataTableNameAttribute : Attribute
    {
        /// <summary>
        ///     使用此字段，「单库的情况」会创建方向的表；与EntityName同表名
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        ///     是注释 在创建表结构时使用
        /// </summary>
        public string TableDescription { get; set; }

        /// <summary>
        ///     是否禁用删除功能（禁用后只能调用IsDeleted逻辑删除）
        /// </summary>
        public bool IsDisabledDelete { get; set; } = false;

        /// <summary>
        ///     是否禁用直接更新所有值（禁用后只能调用WhereExpression更新）
        /// </summary>
        public bool IsDisabledUpdateAll { get; set; } = false;

        /// <summary>
        ///     创建表格时将字段排序
        /// </summary>
        public bool IsCreateTableFiledSort { get; set; }

        /// <summary>
        ///     鉴识别器的值，用于区分表中的不同实体，这个属性是可选的。
        ///     比如不通的产品 或 不同的用途功能等等，那么我们为这样的子类设定不同的值。这个值会反映在数据表中实体类型標識字段。
        ///     注意这个标识值还是不要经常改变啊。
        /// </summary>
        public string Discrimator { get; set; }

        /// <summary>
        /// Leaves TableName null; callers that read this attribute must handle a missing name.
        /// </summary>
        public DataTableNameAttribute()
        {
        }

        /// <see cref="DataTableNameAttribute" />
        /// <param name="tableName"> 表名 </param>
        public DataTableNameAttribute(string tableName)
        {
            // Only the name is set; IsDisabledDelete and IsDisabledUpdateAll stay false, and
            // IsCreateTableFiledSort stays at its default of false.
            TableName = tableName;
        }

        /// <inheritdoc cref="DataTableNameAttribute(string,string,bool,bool)" />
        /// <see cref="DataTableNameAttribute" />
        /// <param name="tableName"> 表名 </param>
        /// <param name="tableDescription"> 表格描述 </param>
        public DataTableNameAttribute(string tableName, string tableDescription)
        {
            // The description is stored as given; a null value is not replaced.
            TableName = tableName;
            TableDescription = tableDescription;
        }

        /// <inheritdoc cref="DataTableNameAttribute(string,string,bool,bool)" />
        /// <see cref="DataTableNameAttribute" />
        /// <param name="tableName"> 表名 </param>
        /// <param name="tableDescription"> 表格描述 </param>
        /// <param name="isDisabledDelete"> 是否禁用删除功能 </param>
        public DataTableNameAttribute(string tableName, string tableDescription, bool isDisabledDelete)
        {
            // IsDisabledUpdateAll has no constructor parameter, so it can only be set through the
            // named property in the attribute usage.
            TableName = tableName;
            TableDescription = tableDescription;
            IsDisabledDelete = isDisabledDelete;
        }

        /// <inheritdoc cref="DataTableNameAttribute(string,string,bool,bool)" />
        /// <see cref="DataTableNameAttribute" />
        /// <param name="tableName"> 表名 </param>
        /// <param name="tableDescription"> 表格描述 </param>
        /// <param name="isDisabledDelete"> 是否禁用删除功能 </param>
        /// <param name="isCreateTableFieldSort"> 创建表格时将字段排序 </param>
        public DataTableNameAttribute(string tableName, string tableDescription, bool isDisabledDelete, bool isCreateTableFieldSort)
        {
            // The argument isCreateTableFieldSort fills the property spelled
            // IsCreateTableFiledSort; a rename has to keep both in step.
            TableName = tableName;
            TableDescription = tableDescription;
            IsDisabledDelete = isDisabledDelete;
            IsCreateTableFiledSort = isCreateTableFieldSort;
        }
    }
}
