using System;
using System.Text;

namespace Zenlarel
{
    /// <summary>
    /// Hands out one reusable StringBuilder per thread for building short messages.
    /// </summary>
    public static class StringBuilderCache
    {
        [ThreadStatic]
        private static StringBuilder s_Cached;

        /// <summary>
        /// The thread's cached builder, emptied, or a new one while the cached one is in use.
        /// </summary>
        public static StringBuilder Acquire()
        {
            StringBuilder builder = s_Cached;
            if (builder == null)
            {
                return new StringBuilder();
            }
            s_Cached = null;
            builder.Clear();
            return builder;
        }

        /// <summary>
        /// The builder's text; the builder goes back to the cache.
        /// </summary>
        public static string GetStringAndRelease(StringBuilder builder)
        {
            string result = builder.ToString();
            s_Cached = builder;
            return result;
        }
    }
}
