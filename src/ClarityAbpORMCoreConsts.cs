/*
 * Shared constants: the fallback tenant id for cache keys, the section name for connection
 * options, and a time zone looked up when the class is first used.
 */
using System;

namespace Clarity.Abp.ORMCore
{
    public static class ClarityAbpORMCoreConsts
    {
        /// <summary>
        /// 默认租户ID
        /// </summary>
        public static Guid DefaultTenantId = Guid.Empty;

        public static string DbConnectionOptionKey = "DbConnectionOption";

        /// <summary>
        /// 中国标准时间
        /// </summary>
        public static TimeZoneInfo ChinaStandardTime = TimeZoneInfo.FindSystemTimeZoneById("China Standard Time");
    }
}
