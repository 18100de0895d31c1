using System;

namespace ETFArbitragingWindow.Extended
{
    /// <summary>
    /// 浮点数比较
    /// </summary>
    public static class DoubleExtended
    {
        /// <summary>
        /// Differences below this count as equal, so rounding noise such as -1E-12 equals 0.
        /// </summary>
        private const double Epsilon = 1E-8;

        /// <summary>
        /// 大于或等于
        /// </summary>
        public static bool GreaterThanOrEqual(this double value, double other)
        {
            return value > other || Math.Abs(value - other) < Epsilon;
        }
    }
}
