namespace Clarity.Abp.ORMCore.Data
{
    /// <summary>
    /// 数据库上下文选项
    /// </summary>
    public class AbpDbContextOptions
    {
    }
}
