using System;

namespace Zenlarel
{
    /// <summary>
    /// Represents BSON constants.
    /// </summary>
    public static class BsonConstants
    {
        // private static fields
	    private static readonly long __dateTimeMaxValueMillisecondsSinceEpoch;
        private static readonly long __dateTimeMinValueMillisecondsSinceEpoch;
        private static readonly DateTime __unixEpoch;

        // static constructor
        static BsonConstants()
        {
            // DateTime subtraction ignores Kind, so the limits below are plain tick differences
            // from this instant.
            __unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // A tick is 100 ns, so dividing by 10000 gives whole milliseconds; for example, 25000
            // ticks give 2.
            __dateTimeMaxValueMillisecondsSinceEpoch = (DateTime.MaxValue - __unixEpoch).Ticks / TimeSpan.TicksPerMillisecond;
            // MinValue lies before the epoch, so this limit is negative; division truncates toward
            // zero, so -25000 ticks give -2.
            __dateTimeMinValueMillisecondsSinceEpoch = (DateTime.MinValue - __unixEpoch).Ticks / TimeSpan.TicksPerMillisecond;
        }

        // public properties
        /// <summary>
        /// Gets the DateTime.MaxValue in milliseconds since epoch.
        /// </summary>
        public static long DateTimeMaxValueMillisecondsSinceEpoch
        {
            get { return __dateTimeMaxValueMillisecondsSinceEpoch; }
        }

        /// <summary>
        /// Gets the DateTime.MinValue in milliseconds since epoch.
        /// </summary>
        public static long DateTimeMinValueMillisecondsSinceEpoch
        {
            get { return __dateTimeMinValueMillisecondsSinceEpoch; }
        }

        /// <summary>
        /// Gets the UnixEpoch (January 1, 1970).
        /// </summary>
        public static DateTime UnixEpoch
        {
            get { return __unixEpoch; }
        }
    }
}
