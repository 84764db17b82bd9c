/*
 * Defines string constants: the names of global lookup domains and the name of a cache.
 */
namespace WelveVo.Constants
{
    public static class AppConstants
    {
        /// <summary>
        /// Names of the global lookup domains kept in the persisted caches.
        /// </summary>
        public static class GlobalDomains
        {
            /// <summary>
            /// ProjectDAO reads each requested domain as a property of the cache's JSON object, so
            /// these values must match the stored keys exactly.
            /// </summary>
            public const string REPREASON = "REPREASON";
            public const string SRSUBTYPE = "SRSUBTYPE";
            public const string SRTYPE = "SRTYPE";
            public const string CLASS_ATTRIBUTE = "CLASS_ATTRIBUTE";
            public const string CRAFT = "CRAFT";
            public const string INITIALPHOTOPROMPT = "INITIALPHOTOPROMPT";
            public const string INITIALVOICEPROMPT = "INITIALVOICEPROMPT";
        }

        public static class CacheConstants
        {
            /// <summary>
            /// Used as a preferences key when passed as a cache name.
            /// </summary>
            public const string OPENREQUESTS = "OpenRequests";
        }
    }
}
