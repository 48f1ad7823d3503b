namespace Clarity.Abp.ORMCore.Enums
{
    /// <summary>
    /// Values are implicit, so Equal is 0 and DateRange is 14; inserting a member shifts every
    /// later value.
    /// </summary>
    public enum QueryOperatorEnum
    {
        Equal,
        Like,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        In,
        NotIn,
        LikeLeft,
        LikeRight,
        /// <summary>
        /// 不等于 SQL != 比如 != '2022-09-28 15:58:58.7230000'
        /// </summary>
        NoEqual,
        /// <summary>
        /// IS NULL 或者 为空
        /// 不传Value
        /// </summary>
        IsNullOrEmpty,
        /// <summary>
        /// IS NOT NULL
        /// 不传Value
        /// </summary>
        IsNot,
        /// <summary>
        /// NOT LIKE 包含
        /// </summary>
        NoLike,
        /// <summary>
        /// between and in left and right
        /// </summary>
        DateRange,
    }
}
