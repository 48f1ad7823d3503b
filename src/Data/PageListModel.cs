using System.Collections.Generic;

namespace Clarity.Abp.ORMCore.Data
{
    /// <summary>
    /// 分页结果，页码从1开始
    /// </summary>
    public class PageListModel<T>
    {
        /// <summary>
        /// 页码
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 每页条数
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 总条数
        /// </summary>
        public long TotalCount { get; set; }

        /// <summary>
        /// 当前页数据
        /// </summary>
        public List<T> Items { get; set; } = new List<T>();
    }
}
