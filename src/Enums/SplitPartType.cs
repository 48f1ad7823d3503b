namespace Clarity.Abp.ORMCore.Enums
{
    /// <summary>
    /// 分表维度
    /// </summary>
    public enum SplitPartType
    {
        /// <summary>
        /// table_20230927
        /// </summary>
        Day,
        /// <summary>
        /// table_202309_27
        /// </summary>
        Week,
        /// <summary>
        /// 月
        /// </summary>
        Month,
        /// <summary>
        /// The explicit values give Day 0, Week 1, Month 2, Month_6 1000, Season 3, Year 4 and
        /// _Custom 5; Season must stay 3 so the later values do not move.
        /// </summary>
        Month_6 = 1000,
        /// <summary>
        /// 季度
        /// </summary>
        Season = 3,
        /// <summary>
        /// 年
        /// </summary>
        Year,
        /// <summary>
        /// 自定义方案，必须有SplitTableAttribute的自定义方法；
        /// 否则可能会抛出异常
        /// </summary>
        _Custom,
    }
}
