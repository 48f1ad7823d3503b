/*
 * Holds the connection string name and the resolved string of a database context that is being
 * created. The value sits in an AsyncLocal, so code running during creation can read it through
 * Current. Use sets the value and returns a handle whose disposal restores the value that came
 * before.
 */
using System;
using System.Threading;
using Volo.Abp;

namespace Clarity.Abp.ORMCore.Uow
{
    /// <summary>
    /// 正在创建的数据库上下文的连接信息，只在 <see cref="Use"/> 的范围内可见
    /// </summary>
    public class OrmDbContextCreationContext
    {
        private static readonly AsyncLocal<OrmDbContextCreationContext> _current = new AsyncLocal<OrmDbContextCreationContext>();

        public static OrmDbContextCreationContext Current => _current.Value;

        public string ConnectionStringName { get; }

        public string ConnectionString { get; }

        public OrmDbContextCreationContext(string connectionStringName, string connectionString)
        {
            ConnectionStringName = connectionStringName;
            ConnectionString = connectionString;
        }

        public static IDisposable Use(OrmDbContextCreationContext context)
        {
            var previous = Current;
            _current.Value = context;
            // The handle restores the captured previous value rather than null, so disposing an
            // inner Use brings back the outer context.
            return new DisposeAction(() => _current.Value = previous);
        }
    }
}
