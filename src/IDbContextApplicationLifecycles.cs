using System.Data.Common;

using Clarity.Abp.ORMCore.Data;

namespace Clarity.Abp.ORMCore
{
    /// <summary>
    /// 数据库上下文生命周期
    /// </summary>
    public interface IDbContextApplicationLifecycles
    {
        /// <summary>
        /// 执行顺序
        /// </summary>
        int ExecutionOrder { get; }

        /// <summary>
        /// 客户端配置
        /// </summary>
        void OnClientConfig(DbConnectionOption sqlClient);

        /// <summary>
        /// 数据执行后
        /// </summary>
        void DataExecuted(object oldValue, object entityInfo);

        /// <summary>
        /// 数据执行前
        /// </summary>
        void DataExecuting(object oldValue, object entityInfo);

        /// <summary>
        /// SQL执行前
        /// </summary>
        void OnLogExecuting(string sql, DbParameter[] parameters);

        /// <summary>
        /// SQL执行后
        /// </summary>
        void OnLogExecuted(string sql, DbParameter[] parameters);
    }
}
