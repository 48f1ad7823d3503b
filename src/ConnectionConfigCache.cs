/*
 * Builds cache keys shaped I:tenant|T:type full name|S:connection string; a null tenant becomes
 * DefaultTenantId.
 */
using System;

namespace Clarity.Abp.ORMCore
{
    [Serializable]
    public class ConnectionConfigCache
    {
        public static string GetCacheKey(Guid? tenantId, Type contextType, string connectionString)
            => $"I:{tenantId ?? ClarityAbpORMCoreConsts.DefaultTenantId}|T:{contextType.FullName}|S:{connectionString}";

        public bool State { get; set; }
    }
}
