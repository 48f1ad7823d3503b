// Stand-in for the ABP package Volo.Abp.Uow, which no registry here serves.
// Own code written from this project's callers: a unit of work with a service scope of its own that
// holds database and transaction APIs by key, commits them on completion and rolls them back when
// it is disposed uncompleted.
using System.Data;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Threading;

namespace Volo.Abp.Uow
{
    public class AbpUnitOfWorkOptions
    {
        public bool IsTransactional { get; set; }

        public IsolationLevel? IsolationLevel { get; set; }
    }

    public interface IDatabaseApi
    {
    }

    public interface ITransactionApi : IDisposable
    {
        Task CommitAsync(CancellationToken cancellationToken = default);
    }

    public interface ISupportsRollback
    {
        Task RollbackAsync(CancellationToken cancellationToken = default);
    }

    public interface IUnitOfWorkEnabled
    {
    }

    public interface IUnitOfWork : IDisposable
    {
        AbpUnitOfWorkOptions Options { get; }

        IServiceProvider ServiceProvider { get; }

        IDatabaseApi FindDatabaseApi(string key);

        void AddDatabaseApi(string key, IDatabaseApi api);

        ITransactionApi FindTransactionApi(string key);

        void AddTransactionApi(string key, ITransactionApi api);

        Task CompleteAsync(CancellationToken cancellationToken = default);
    }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork Current { get; }

        IUnitOfWork Begin(AbpUnitOfWorkOptions options = null);
    }

    public interface IUnitOfWorkManagerAccessor
    {
        IUnitOfWorkManager UnitOfWorkManager { get; }
    }

    public class UnitOfWorkManager : IUnitOfWorkManager, ISingletonDependency
    {
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly AsyncLocal<IUnitOfWork> _current = new();

        public UnitOfWorkManager(IServiceScopeFactory scopeFactory)
        {
            _scopeFactory = scopeFactory;
        }

        public IUnitOfWork Current => _current.Value;

        /// <summary>
        /// Starts a unit of work that is current until it is disposed.
        /// </summary>
        public IUnitOfWork Begin(AbpUnitOfWorkOptions options = null)
        {
            // Every Begin makes a new unit of work with its own service scope, even when one is
            // already current; ABP's Begin, unless requiresNew is set, returns a child that shares
            // the outer unit of work. Here the outer one becomes current again when this one is
            // disposed.
            var outer = _current.Value;
            var unitOfWork = new UnitOfWork(_scopeFactory.CreateScope(), options ?? new AbpUnitOfWorkOptions(), () => _current.Value = outer);
            _current.Value = unitOfWork;
            return unitOfWork;
        }
    }

    public class UnitOfWork : IUnitOfWork
    {
        private readonly IServiceScope _scope;
        private readonly Action _onDisposed;
        private readonly Dictionary<string, IDatabaseApi> _databaseApis = new();
        private readonly Dictionary<string, ITransactionApi> _transactionApis = new();
        private bool _completed;
        private bool _disposed;

        public UnitOfWork(IServiceScope scope, AbpUnitOfWorkOptions options, Action onDisposed)
        {
            _scope = scope;
            Options = options;
            _onDisposed = onDisposed;
        }

        public AbpUnitOfWorkOptions Options { get; }

        public IServiceProvider ServiceProvider => _scope.ServiceProvider;

        public IDatabaseApi FindDatabaseApi(string key) => _databaseApis.GetValueOrDefault(key);

        public void AddDatabaseApi(string key, IDatabaseApi api) => _databaseApis.Add(key, api);

        public ITransactionApi FindTransactionApi(string key) => _transactionApis.GetValueOrDefault(key);

        public void AddTransactionApi(string key, ITransactionApi api) => _transactionApis.Add(key, api);

        /// <summary>
        /// Only commits the transaction APIs; ABP's CompleteAsync first saves the changes of
        /// database APIs that support saving, and raises the Completed event.
        /// </summary>
        public async Task CompleteAsync(CancellationToken cancellationToken = default)
        {
            foreach (var transactionApi in _transactionApis.Values)
            {
                await transactionApi.CommitAsync(cancellationToken);
            }

            _completed = true;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (!_completed)
            {
                foreach (var rollback in _transactionApis.Values.OfType<ISupportsRollback>())
                {
                    AsyncHelper.RunSync(() => rollback.RollbackAsync());
                }
            }

            foreach (var transactionApi in _transactionApis.Values)
            {
                transactionApi.Dispose();
            }

            _scope.Dispose();
            _onDisposed();
        }
    }
}
