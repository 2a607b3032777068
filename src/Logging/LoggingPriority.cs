namespace HcUtility.Logging
{
    /// <summary>
    /// Numeric priorities for log entries, rising from 0 (Lowest) to 4 (Highest).
    /// </summary>
    public struct LoggingPriority
    {
        /// <summary>
        /// 最低优先级
        /// </summary>
        public const int Lowest = 0;

        /// <summary>
        /// 低优先级
        /// </summary>
        public const int Low = 1;

        /// <summary>
        /// 普通优先级
        /// </summary>
        public const int Normal = 2;

        public const int High = 3;

        public const int Highest = 4;
    }
}
