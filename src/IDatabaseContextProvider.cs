/*
 * Resolves database contexts by their type and exposes the ABP lazy service provider for resolving
 * further services.
 */
using System.Threading.Tasks;

using Volo.Abp.DependencyInjection;

namespace Clarity.Abp.ORMCore
{
    /// <summary>
    /// 数据库上下文链接提供者
    /// </summary>
    public interface IDatabaseContextProvider
    {
        IAbpLazyServiceProvider LazyServiceProvider { get; }

        /// <summary>
        /// 根据数据库上下文类型获取该数据库上下文
        /// </summary>
        Task<TDbContext> GetDbContextAsync<TDbContext>() where TDbContext : IDatabaseContext;
    }
}
