/*
 * Holds the current IDatabaseContext for each asynchronous flow through one shared instance. A
 * value set here reaches async calls started afterwards, but a value set inside those calls does
 * not flow back.
 */
using System.Threading;

namespace Clarity.Abp.ORMCore
{
    public sealed class AsyncLocalDbContextAccessor
    {
        public static AsyncLocalDbContextAccessor Instance { get; } = new AsyncLocalDbContextAccessor();

        private readonly AsyncLocal<IDatabaseContext> _currentScope;

        public IDatabaseContext Current
        {
            get => _currentScope.Value;
            set => _currentScope.Value = value;
        }

        private AsyncLocalDbContextAccessor()
        {
            _currentScope = new AsyncLocal<IDatabaseContext>();
        }
    }
}
