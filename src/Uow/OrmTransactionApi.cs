/*
 * Adapts an IDatabaseContext to the unit of work's transaction API. Commit, rollback and dispose
 * each forward directly to the context. Disposing this object therefore disposes the whole
 * context, not only its transaction.
 */
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Uow;

namespace Clarity.Abp.ORMCore.Uow
{
    /// <summary>
    /// 工作单元中的数据库上下文事务：提交、回滚与释放都交给数据库上下文
    /// </summary>
    public class OrmTransactionApi : ITransactionApi, ISupportsRollback
    {
        private readonly IDatabaseContext _dbContext;

        public OrmTransactionApi(IDatabaseContext dbContext)
        {
            _dbContext = dbContext;
        }

        public IDatabaseContext GetDbContext() => _dbContext;

        public Task CommitAsync(CancellationToken cancellationToken = default) => _dbContext.CommitAsync(cancellationToken);

        public Task RollbackAsync(CancellationToken cancellationToken = default) => _dbContext.RollbackAsync(cancellationToken);

        public void Dispose() => _dbContext.Dispose();
    }
}
