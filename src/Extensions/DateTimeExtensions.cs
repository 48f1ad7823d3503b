/*
 * Converts a DateTime between time zones, with local time as the default source.
 */
using System;

namespace Clarity.Abp.ORMCore.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// 将时间从源时区（为空时为本地时区）转换到指定时区
        /// </summary>
        public static DateTime AssignTimeZoneDateTime(this DateTime dateTime, TimeZoneInfo timeZone, TimeZoneInfo sourceTimeZone)
        {
            // ConvertTime throws when a Utc or Local Kind on the value disagrees with the source
            // zone.
            return TimeZoneInfo.ConvertTime(dateTime, sourceTimeZone ?? TimeZoneInfo.Local, timeZone);
        }
    }
}
