/*
 * Returns every requested DbContext type unchanged; registered as a singleton service through
 * ISingletonDependency.
 */
using System;
using Volo.Abp.DependencyInjection;

namespace Clarity.Abp.ORMCore
{
    /// <summary>
    /// 数据库上下文类型提供者：没有替换的上下文类型，原样返回
    /// </summary>
    public class EfCoreDbContextTypeProvider : IEfCoreDbContextTypeProvider, ISingletonDependency
    {
        public Type GetDbContextType(Type dbContextType) => dbContextType;
    }
}
