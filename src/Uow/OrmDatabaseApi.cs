/*
 * Wraps one IDatabaseContext as the database API that a unit of work stores under a key, and
 * exposes it through DbContext.
 */
using Volo.Abp.Uow;

namespace Clarity.Abp.ORMCore.Uow
{
    /// <summary>
    /// 工作单元中保存的数据库上下文
    /// </summary>
    public class OrmDatabaseApi : IDatabaseApi
    {
        public IDatabaseContext DbContext { get; }

        public OrmDatabaseApi(IDatabaseContext dbContext)
        {
            DbContext = dbContext;
        }
    }
}
