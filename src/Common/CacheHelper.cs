using System;
using System.Web;
using System.Web.Caching;

namespace EMSPR.Common
{
    /// <summary>
    /// Values kept in the application's cache until their expiry time.
    /// </summary>
    public static class CacheHelper
    {
        public static void AddCache(string key, object value, DateTime expiry)
        {
            HttpRuntime.Cache.Insert(key, value, null, expiry, Cache.NoSlidingExpiration);
        }

        /// <summary>
        /// The value under key, or null when there is none or it has expired.
        /// </summary>
        public static object GetCache(string key)
        {
            return string.IsNullOrEmpty(key) ? null : HttpRuntime.Cache.Get(key);
        }
    }
}
