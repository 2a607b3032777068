/*
 * Holds string constants naming the log categories, one for general messages and one for tracing.
 */
namespace HcUtility.Logging
{
    public struct LoggingCategory
    {
        /// <summary>
        /// 常规信息Category
        /// </summary>
        public const string General = "General";

        public const string Trace = "Trace";
    }
}
