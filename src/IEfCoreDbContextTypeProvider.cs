/*
 * Maps a requested DbContext type to the context type to use.
 */
using System;

namespace Clarity.Abp.ORMCore
{
    /// <summary>
    /// 数据库上下文类型提供者
    /// </summary>
    public interface IEfCoreDbContextTypeProvider
    {
        Type GetDbContextType(Type dbContextType);
    }
}
