// Stand-in for the ABP packages Volo.Abp.Security, Volo.Abp.Timing, Volo.Abp.Linq and
// Volo.Abp.Threading, which no registry here serves. Own code written from this project's callers.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
    }

    /// <summary>
    /// No sign-in here: the current user is always anonymous.
    /// </summary>
    public class AnonymousCurrentUser : ICurrentUser, ITransientDependency
    {
        public Guid? Id => null;
    }
}

namespace Volo.Abp.Timing
{
    public interface IClock
    {
        DateTime Now { get; }
    }

    public class Clock : IClock, ITransientDependency
    {
        public DateTime Now => DateTime.Now;
    }
}

namespace Volo.Abp.Linq
{
    public interface IAsyncQueryableExecuter
    {
    }
}

namespace Volo.Abp.Threading
{
    public interface ICancellationTokenProvider
    {
        CancellationToken Token { get; }
    }

    public class NullCancellationTokenProvider : ICancellationTokenProvider
    {
        public static NullCancellationTokenProvider Instance { get; } = new();

        public CancellationToken Token => CancellationToken.None;
    }

    public static class CancellationTokenProviderExtensions
    {
        /// <summary>
        /// The preferred token unless it is the default one; then the provider's.
        /// </summary>
        public static CancellationToken FallbackToProvider(this ICancellationTokenProvider provider, CancellationToken preferredValue = default)
        {
            return preferredValue == default ? provider.Token : preferredValue;
        }
    }
}
