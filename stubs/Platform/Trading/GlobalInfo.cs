// Stand-in for the platform's global information (Cubic.GlobalInfo: the constant lists such as
// "PriceStrategy", and the request centre that carries messages to the servers) and for its
// connection timeout (Cubic.Connection). Requests go to the in-process trade server.
using System.Collections.Generic;
using System.Linq;
using Cubic.Trade;

namespace Cubic.Connection
{
    /// <summary>请求超时（毫秒），可由 int 转换；0 或负数为不限</summary>
    public struct Timeout
    {
        private readonly int _milliseconds;

        public Timeout(int milliseconds)
        {
            _milliseconds = milliseconds;
        }

        public int Milliseconds
        {
            get { return _milliseconds; }
        }

        public static implicit operator Timeout(int milliseconds)
        {
            return new Timeout(milliseconds);
        }
    }
}

namespace Cubic.GlobalInfo
{
    /// <summary>常量表的一项，如 Category "PriceStrategy"、InteriorId "AT"、DisplayName "自动"</summary>
    public class GlobalConst
    {
        private static readonly List<GlobalConst> All = new List<GlobalConst>();

        public string Category { get; set; }
        public string InteriorId { get; set; }
        public string DisplayName { get; set; }

        /// <summary>加入一项（同类同 id 的旧项被替换）</summary>
        public static void Add(GlobalConst item)
        {
            lock (All)
            {
                All.RemoveAll(x => x.Category == item.Category && x.InteriorId == item.InteriorId);
                All.Add(item);
            }
        }

        public static List<GlobalConst> GetGlobalConstDataList(string category)
        {
            lock (All)
            {
                return All.Where(x => x.Category == category).ToList();
            }
        }

        /// <summary>未知时为 null</summary>
        public static GlobalConst GetGlobalConst(string category, string interiorId)
        {
            lock (All)
            {
                return All.FirstOrDefault(x => x.Category == category && x.InteriorId == interiorId);
            }
        }

        internal static void Clear()
        {
            lock (All)
            {
                All.Clear();
            }
        }
    }

    public class RequestCenter
    {
        private static readonly RequestCenter Instance = new RequestCenter();

        public static RequestCenter ReqCenter
        {
            get { return Instance; }
        }

        /// <summary>把请求交给交易服务并返回应答；超时内拿不到服务则抛 TimeoutException</summary>
        public object Request(object request, Cubic.Connection.Timeout timeout)
        {
            return TradeServer.Instance.Request(request, timeout.Milliseconds);
        }
    }
}
