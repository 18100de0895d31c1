using System;

namespace ETFArbitragingWindow.Chart
{
    /// <summary>
    /// 一分钟的价格
    /// </summary>
    public class MinuteData
    {
        public MinuteData(DateTime time, double price)
        {
            this.Time = time;
            this.Price = price;
        }

        public DateTime Time { get; private set; }

        public double Price { get; private set; }
    }
}
