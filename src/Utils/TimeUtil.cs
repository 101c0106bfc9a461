/*
 * Converts between DateTime and Unix time in whole seconds, with every conversion measured from a
 * single UTC epoch constant. FromUnixTime and ToDateTime both return local time, and ToDateTime
 * also logs the UTC and local values.
 */
using System;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// 時間に対する便利なメソッドが集められているクラス
    /// </summary>
    public class TimeUtil
    {
        private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 現在時間を取得(秒)
        /// </summary>
        public static long CurrentTime()
        {
            return TimeUtil.FromDateTime(DateTime.UtcNow);
        }

        /// <summary>
        /// Unixtimeをローカルタイムに変換
        /// </summary>
        /// <returns>変換後のDateTime</returns>
        /// <param name="unixTime">変換したいUnixtime</param>
        public static DateTime FromUnixTime(long unixTime)
        {
            // For example, 3600 is one hour after the epoch in UTC, then shifted into the
            // machine's local zone.
            return UNIX_EPOCH.AddSeconds(unixTime).ToLocalTime();
        }

        /// <summary>
        /// DateTimeをUnixtimeに変換
        /// </summary>
        /// <returns>変換後のUnixtime(秒)</returns>
        /// <param name="dateTime">変換したいDateTime</param>
        public static long FromDateTime(DateTime dateTime)
        {
            // ToUniversalTime treats a DateTime of Unspecified kind as local, so such a value is
            // shifted by the local offset before the subtraction.
            double secOfUtcDateTime = (dateTime.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;

            // The cast truncates toward zero, so 1.9 seconds gives 1 and -1.9 gives -1.
            return (long)(secOfUtcDateTime);
        }

        /// <summary>
        /// Unixtimeをローカルタイムに変換
        /// </summary>
        /// <returns>変換後のDateTime</returns>
        /// <param name="unixTime">変換したいUnixtime</param>
        public static DateTime ToDateTime (long unixTime)
        {
            var time = UNIX_EPOCH.AddSeconds(unixTime);
            Debug.Log(string.Format("time: {0}, localTime: {1}", time, time.ToLocalTime()));
            return time.ToLocalTime();
        }

        /// <summary>
        /// 現在時間を取得(ミリ秒)
        /// </summary>
        public static long CurrentTimeMillis()
        {
            // Uses the same epoch as CurrentTime but counts milliseconds, truncated by the cast.
            return (long)(DateTime.UtcNow - UNIX_EPOCH).TotalMilliseconds;
        }
    }
}
