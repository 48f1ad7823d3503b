/*
 * Builds and owns one EF Core SQLite context per instance and wraps it with database creation, an
 * explicit transaction, online backup and repository creation. Initialize must run before anything
 * else. It loads the ordered lifecycles, lets each one see the connection options, and builds the
 * context with a model cache key per context type and tenant name, plus a command interceptor.
 * Every repository from GetDbRepository shares that context and any transaction begun through
 * BeginAsync. Saving through the context fills audit and concurrency columns and notifies the
 * lifecycles around each changed entity, and reader, non-query and scalar commands are reported to
 * them as well.
 */
using Clarity.Abp.ORMCore.Data;
using Clarity.Abp.ORMCore.DbRepositories;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Clarity.Abp.ORMCore
{
    /// <summary>
    /// 数据库服务：EF Core 与 SQLite
    /// </summary>
    public class DatabaseServices : IDatabaseServices, ITransientDependency
    {
        /// <summary>
        /// The current tenant, user, clock and unit-of-work manager below are resolved through this
        /// provider only when first read.
        /// </summary>
        public IAbpLazyServiceProvider LazyServiceProvider { get; }

        /// <summary>
        /// Read by Initialize, where its Name becomes part of the context's model cache key.
        /// </summary>
        public ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();

        public ICurrentUser CurrentUserService => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();

        public IClock Clock => LazyServiceProvider.LazyGetRequiredService<IClock>();

        public IUnitOfWorkManager UnitOfWorkManager => LazyServiceProvider.LazyGetRequiredService<IUnitOfWorkManager>();

        /// <summary>
        /// The registered lifecycles in ExecutionOrder.
        /// </summary>
        internal IReadOnlyList<IDbContextApplicationLifecycles> Lifecycles { get; private set; } = Array.Empty<IDbContextApplicationLifecycles>();

        /// <summary>
        /// Null until Initialize runs; every repository and method below reaches the database
        /// through this property.
        /// </summary>
        internal OrmEfDbContext Db { get; private set; }

        /// <summary>
        /// Set by BeginAsync and cleared by CommitAsync or RollbackAsync, so this instance holds at
        /// most one transaction at a time.
        /// </summary>
        private IDbContextTransaction _transaction;

        public DatabaseServices(IAbpLazyServiceProvider lazyServiceProvider)
        {
            LazyServiceProvider = lazyServiceProvider;
        }

        /// <summary>
        /// Builds the EF Core context and its model at once, so the model sees the tenant that is
        /// current now; models are cached per context type and tenant name.
        /// </summary>
        public void Initialize(Type contextType, string connectionString, Action<ModelBuilder> func)
        {
            // OrderBy is a stable sort, so lifecycles with the same ExecutionOrder keep the order
            // the container returns them in; SaveChangesAsync and the command interceptor iterate
            // this same sorted list.
            Lifecycles = LazyServiceProvider.GetServices<IDbContextApplicationLifecycles>().OrderBy(x => x.ExecutionOrder).ToList();
            var option = LazyServiceProvider.LazyGetRequiredService<IOptions<DbConnectionOption>>().Value;
            foreach (var lifecycle in Lifecycles)
            {
                // Each lifecycle receives the same bound options object before the context exists,
                // so a change one lifecycle makes to it is visible to the ones after it in the
                // loop.
                lifecycle.OnClientConfig(option);
            }

            // Replacing the model cache key factory lets one context class hold several models;
            // the interceptor gets this instance so it can read Lifecycles when commands run.
            var options = new DbContextOptionsBuilder<OrmEfDbContext>()
                .UseSqlite(connectionString)
                .ReplaceService<IModelCacheKeyFactory, OrmModelCacheKeyFactory>()
                .AddInterceptors(new OrmCommandInterceptor(this))
                .Options;
            // The tenant name is captured here and stays fixed for this context, so a later switch
            // of the current tenant does not change its model.
            Db = new OrmEfDbContext(options, this, contextType, CurrentTenant.Name, func);
            // Reading Model forces OnModelCreating to run now, under the current tenant, rather
            // than at the first query; when a model for the same context type and tenant is
            // already cached, func is not called again.
            _ = Db.Model;
        }

        /// <summary>
        /// Creates the database, then every mapped table that does not exist yet with its indexes;
        /// existing tables are kept as they are.
        /// </summary>
        public async Task<bool> CreateDatabaseAsync(CancellationToken cancellationToken = default)
        {
            var creator = Db.GetService<IRelationalDatabaseCreator>();
            // The SQLite database is created only when it is absent; an existing one is reused.
            if (!await creator.ExistsAsync(cancellationToken))
            {
                await creator.CreateAsync(cancellationToken);
            }

            var model = Db.GetService<IDesignTimeModel>().Model;
            var missing = new List<MigrationOperation>();
            // Diffing against a null source gives the table and index creations that would build
            // the whole model from nothing.
            foreach (var operation in Db.GetService<IMigrationsModelDiffer>().GetDifferences(null, model.GetRelationalModel()))
            {
                // A table creation is judged by its own name and an index creation by its table's
                // name; any other operation maps to null and is always kept.
                var table = operation switch
                {
                    CreateTableOperation createTable => createTable.Name,
                    CreateIndexOperation createIndex => createIndex.Table,
                    _ => null,
                };
                // All checks happen before anything runs, so an index on a missing table is kept
                // along with that table, while every index on a table that already exists is
                // dropped from the list even if the index itself is absent.
                if (table == null || !await TableExistsAsync(table, cancellationToken))
                {
                    missing.Add(operation);
                }
            }

            // The SQL generator receives the model along with the kept operations.
            var commands = Db.GetService<IMigrationsSqlGenerator>().Generate(missing, model);
            await Db.GetService<IMigrationCommandExecutor>().ExecuteNonQueryAsync(commands, Db.GetService<IRelationalConnection>(), cancellationToken);
            // Returns true whenever it completes; a failure surfaces as an exception instead of
            // false.
            return true;
        }

        private async Task<bool> TableExistsAsync(string table, CancellationToken cancellationToken)
        {
            // The interpolated string becomes a FormattableString, so the table name goes to SQL
            // as a parameter; EF Core needs the scalar column named Value to compose SingleAsync
            // over the query, and one matching row in sqlite_master gives COUNT 1 and therefore
            // true.
            return await Db.Database.SqlQuery<int>($"SELECT COUNT(*) AS \"Value\" FROM sqlite_master WHERE type = 'table' AND name = {table}").SingleAsync(cancellationToken) > 0;
        }

        public async Task BeginAsync(CancellationToken cancellationToken = default)
        {
            // EF Core refuses a second transaction while one is open on the context, so each
            // BeginAsync must be ended by CommitAsync or RollbackAsync before the next.
            _transaction = await Db.Database.BeginTransactionAsync(cancellationToken);
        }

        public async Task BeginAsync(IsolationLevel level, CancellationToken cancellationToken = default)
        {
            _transaction = await Db.Database.BeginTransactionAsync(level, cancellationToken);
        }

        public async Task CommitAsync(CancellationToken cancellationToken = default)
        {
            // With no transaction begun, commit does nothing; saves made without one were already
            // committed by EF Core's own save transaction.
            if (_transaction != null)
            {
                await _transaction.CommitAsync(cancellationToken);
                // Disposing and clearing the field lets a later BeginAsync start afresh.
                await _transaction.DisposeAsync();
                _transaction = null;
            }
        }

        public async Task RollbackAsync(CancellationToken cancellationToken = default)
        {
            if (_transaction != null)
            {
                // Rolling back discards everything saved since BeginAsync through any repository
                // of this instance, because they all share Db.
                await _transaction.RollbackAsync(cancellationToken);
                await _transaction.DisposeAsync();
                _transaction = null;
            }
        }

        /// <summary>
        /// SQLite's online backup of this database into the file saveFilePath/name.
        /// </summary>
        public async Task<bool> BackupDataBaseAsync(string saveFilePath, string name)
        {
            // CreateDirectory succeeds when the folder already exists and also creates missing
            // parent folders.
            Directory.CreateDirectory(saveFilePath);
            var source = (SqliteConnection)Db.Database.GetDbConnection();
            // The connection is opened only for the backup and closed again only when it was
            // closed before, so a connection already open, e.g. inside a transaction, stays open.
            var wasOpen = source.State == ConnectionState.Open;
            if (!wasOpen)
            {
                await source.OpenAsync();
            }

            try
            {
                // Pooling is off for the target so that disposing it closes the file instead of
                // leaving a pooled connection holding it.
                using var target = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(saveFilePath, name), Pooling = false }.ToString());
                target.Open();
                // BackupDatabase copies the whole source database into the target file, replacing
                // whatever the target held.
                source.BackupDatabase(target);
                return true;
            }
            finally
            {
                if (!wasOpen)
                {
                    await source.CloseAsync();
                }
            }
        }

        public IDbRepository<TEntity, TKey> GetDbRepository<TEntity, TKey>() where TEntity : class, IEntity<TKey>, new()
        {
            // Each call makes a new repository, but every one of them shares this instance's
            // context and transaction.
            return new DbRepository<TEntity, TKey>(this);
        }

        public IDbRepository<TEntity> GetDbRepository<TEntity>() where TEntity : class, IEntity, new()
        {
            return new DbRepository<TEntity>(this);
        }

        public void Dispose()
        {
            // Disposing an uncommitted transaction ends it without commit; the context is disposed
            // after it because the transaction runs on the context's connection.
            _transaction?.Dispose();
            _transaction = null;
            Db?.Dispose();
        }
    }

    /// <summary>
    /// The EF Core context behind one <see cref="DatabaseServices"/>: its model comes from the
    /// handed-in OnModelCreating, and saving fills the audit columns, renews the concurrency stamp
    /// and calls the lifecycles around each saved entity.
    /// </summary>
    internal sealed class OrmEfDbContext : DbContext
    {
        /// <summary>
        /// Supplies the clock, the current user and the lifecycles at save time.
        /// </summary>
        private readonly DatabaseServices _services;
        private readonly Action<ModelBuilder> _onModelCreating;

        public Type ContextType { get; }

        /// <summary>
        /// Part of the model cache key; set once by the constructor.
        /// </summary>
        public string TenantName { get; }

        public OrmEfDbContext(DbContextOptions options, DatabaseServices services, Type contextType, string tenantName, Action<ModelBuilder> onModelCreating)
            : base(options)
        {
            _services = services;
            ContextType = contextType;
            TenantName = tenantName;
            _onModelCreating = onModelCreating;
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The handed-in action runs first so that every entity type and its indexes exist
            // before the renaming below.
            _onModelCreating(modelBuilder);
            foreach (var entityType in modelBuilder.Model.GetEntityTypes())
            {
                foreach (var index in entityType.GetIndexes())
                {
                    // Each index gets the name DbContextHelper.GetIndexName computes from its
                    // table name and the index, in place of EF Core's default name.
                    index.SetDatabaseName(DbContextHelper.GetIndexName(entityType.GetTableName(), index));
                }
            }
        }

        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            // Now and the user id are read once, so every entity in one save gets the same
            // timestamp and user.
            var now = _services.Clock.Now;
            var userId = _services.CurrentUserService.Id;
            var saved = new List<(object OldValue, object Entity)>();
            // The entries are copied to a list first because the loop changes tracked values and
            // may query the database while it runs.
            foreach (var entry in ChangeTracker.Entries().Where(e => e.State is EntityState.Added or EntityState.Modified or EntityState.Deleted).ToList())
            {
                object oldValue = null;
                if (entry.State == EntityState.Added)
                {
                    // Creation fields are filled only when the caller left them unset: a
                    // CreationTime still at default(DateTime) becomes now, and one already set is
                    // kept.
                    SetValue(entry, "CreationTime", now, onlyWhenDefault: true);
                    SetValue(entry, "CreatorId", userId, onlyWhenDefault: true);
                }
                else if (entry.State == EntityState.Modified)
                {
                    // Old values cost one query per modified entity, so they are fetched only when
                    // some lifecycle can receive them; ToObject gives a detached copy, and a row
                    // already gone yields null.
                    if (_services.Lifecycles.Count > 0)
                    {
                        oldValue = (await entry.GetDatabaseValuesAsync(cancellationToken))?.ToObject();
                    }

                    // Modification fields are overwritten on every save of a modified entity.
                    SetValue(entry, "LastModificationTime", now);
                    SetValue(entry, "LastModifierId", userId);
                }

                if (entry.State != EntityState.Deleted)
                {
                    // Added and modified entities get a fresh 32-character hex stamp from the "N"
                    // format; deleted ones keep theirs.
                    SetValue(entry, "ConcurrencyStamp", Guid.NewGuid().ToString("N"));
                }

                // Every changed entity is recorded; added and deleted ones carry a null old value.
                saved.Add((oldValue, entry.Entity));
            }

            // Every DataExecuting call happens before anything is written, entity by entity and,
            // within each entity, lifecycle by lifecycle in ExecutionOrder.
            foreach (var item in saved)
            {
                foreach (var lifecycle in _services.Lifecycles)
                {
                    lifecycle.DataExecuting(item.OldValue, item.Entity);
                }
            }

            // If the base save throws, no DataExecuted call is made.
            var result = await base.SaveChangesAsync(cancellationToken);
            foreach (var item in saved)
            {
                foreach (var lifecycle in _services.Lifecycles)
                {
                    lifecycle.DataExecuted(item.OldValue, item.Entity);
                }
            }

            return result;
        }

        private static void SetValue(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entry, string name, object value, bool onlyWhenDefault = false)
        {
            // Entities without the named property are skipped, so entity types lacking audit or
            // stamp columns save normally.
            if (entry.Metadata.FindProperty(name) == null)
            {
                return;
            }

            var property = entry.Property(name);
            // With onlyWhenDefault, a value is written only over null or default(DateTime): a
            // CreatorId that already holds a value is kept, and a null user id is written as null.
            if (!onlyWhenDefault || property.CurrentValue == null || property.CurrentValue.Equals(default(DateTime)))
            {
                property.CurrentValue = value;
            }
        }
    }

    /// <summary>
    /// Models differ by context type and by tenant, whose name the table names carry.
    /// </summary>
    internal sealed class OrmModelCacheKeyFactory : IModelCacheKeyFactory
    {
        public object Create(DbContext context, bool designTime)
        {
            var orm = (OrmEfDbContext)context;
            // Tuples compare by value, so the same context type under tenants A and B yields two
            // cached models, while contexts for one tenant reuse one; a null tenant name forms a
            // key of its own.
            return (orm.ContextType, orm.TenantName, designTime);
        }
    }

    /// <summary>
    /// Calls the lifecycles' OnLogExecuting and OnLogExecuted around each SQL command.
    /// </summary>
    internal sealed class OrmCommandInterceptor : DbCommandInterceptor
    {
        private readonly DatabaseServices _services;

        public OrmCommandInterceptor(DatabaseServices services)
        {
            _services = services;
        }

        private T Executing<T>(DbCommand command, T result)
        {
            // The parameters are copied into a new array on each call, so lifecycles get a fixed
            // array rather than the command's live collection.
            var parameters = command.Parameters.Cast<DbParameter>().ToArray();
            foreach (var lifecycle in _services.Lifecycles)
            {
                lifecycle.OnLogExecuting(command.CommandText, parameters);
            }

            // The result goes back unchanged, so interception neither replaces nor suppresses the
            // command.
            return result;
        }

        private T Executed<T>(DbCommand command, T result)
        {
            var parameters = command.Parameters.Cast<DbParameter>().ToArray();
            foreach (var lifecycle in _services.Lifecycles)
            {
                lifecycle.OnLogExecuted(command.CommandText, parameters);
            }

            // These hooks run only after a command succeeds; a failing command goes to EF Core's
            // failure callbacks, which are not overridden here.
            return result;
        }

        /// <summary>
        /// Reader, non-query and scalar commands, synchronous and asynchronous alike, all route to
        /// the same two helpers.
        /// </summary>
        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result) => Executing(command, result);

        public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default) => new(Executing(command, result));

        public override DbDataReader ReaderExecuted(DbCommand command, CommandExecutedEventData eventData, DbDataReader result) => Executed(command, result);

        public override ValueTask<DbDataReader> ReaderExecutedAsync(DbCommand command, CommandExecutedEventData eventData, DbDataReader result, CancellationToken cancellationToken = default) => new(Executed(command, result));

        public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result) => Executing(command, result);

        public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default) => new(Executing(command, result));

        public override int NonQueryExecuted(DbCommand command, CommandExecutedEventData eventData, int result) => Executed(command, result);

        public override ValueTask<int> NonQueryExecutedAsync(DbCommand command, CommandExecutedEventData eventData, int result, CancellationToken cancellationToken = default) => new(Executed(command, result));

        public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result) => Executing(command, result);

        public override ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<object> result, CancellationToken cancellationToken = default) => new(Executing(command, result));

        public override object ScalarExecuted(DbCommand command, CommandExecutedEventData eventData, object result) => Executed(command, result);

        public override ValueTask<object> ScalarExecutedAsync(DbCommand command, CommandExecutedEventData eventData, object result, CancellationToken cancellationToken = default) => new(Executed(command, result));
    }
}
