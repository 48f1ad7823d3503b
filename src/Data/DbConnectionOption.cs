namespace Clarity.Abp.ORMCore.Data
{
    /// <summary>
    /// 数据库连接配置，绑定到配置节 <see cref="ClarityAbpORMCoreConsts.DbConnectionOptionKey"/>
    /// </summary>
    public class DbConnectionOption
    {
        /// <summary>
        /// 是否开启种子数据
        /// </summary>
        public bool EnabledDbSeed { get; set; }

        /// <summary>
        /// 是否开启CodeFirst
        /// </summary>
        public bool EnabledCodeFirst { get; set; }

        /// <summary>
        /// 是否开启Saas多租户
        /// </summary>
        public bool EnabledSaasMultiTenancy { get; set; }
    }
}
