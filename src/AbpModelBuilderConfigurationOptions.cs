/*
 * Carries a table prefix and schema for model building; the constructor sets both, and their
 * setters allow later changes.
 */
namespace Clarity.Abp.ORMCore
{
    /// <summary>
    /// 模型构建配置：表前缀与架构
    /// </summary>
    public class AbpModelBuilderConfigurationOptions
    {
        public string TablePrefix { get; set; }

        public string Schema { get; set; }

        public AbpModelBuilderConfigurationOptions(string tablePrefix, string schema)
        {
            TablePrefix = tablePrefix;
            Schema = schema;
        }
    }
}
