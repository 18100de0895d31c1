// Stand-in for the trading platform's order-entry window (Cubic.Business.OrderWindow, BSArea). The
// platform's order ticket is not rebuilt: this window only shows the ticket that a click in the
// five-level quote opens (symbol, side, price, price type). A knock-area (对手价) ticket takes its
// side from the user's SaleCategory setting.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Cubic.Config;
using Cubic.Config.User;
using Cubic.Quotation;
using Cubic.Wizard;

namespace Cubic.Business
{
    /// <summary>委托来源：买入、卖出、成交区（对手价）</summary>
    public enum BSArea
    {
        Buy,
        Sell,
        Arbitrage
    }

    public static class OrderWindow
    {
        /// <summary>显示委托单：isLimitPrice 为 true 时按 price 限价，否则市价</summary>
        public static void Show(string serverCode, double price, bool isLimitPrice, BSArea area, object owner)
        {
            SymbolBase symbol = BusinessCenter.QuotationCenter.GetSymbol(serverCode);
            char side = SideOf(area);
            string priceFormat = "F" + (symbol != null ? symbol.Decimal : 2).ToString(CultureInfo.InvariantCulture);

            var grid = new Grid { Margin = new Thickness(12) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 120 });
            AddRow(grid, "代码", serverCode);
            AddRow(grid, "名称", symbol != null ? symbol.Name : "（未知代码）");
            AddRow(grid, "方向", side == 'B' ? "买入" : "卖出");
            AddRow(grid, "价格类型", isLimitPrice ? "限价" : "市价");
            AddRow(grid, "委托价格", isLimitPrice ? price.ToString(priceFormat, CultureInfo.InvariantCulture) : "—");

            new WindowBase { Title = "委托", Content = grid }.Show(owner, false);
        }

        /// <summary>委托方向 'B'/'S'；成交区的方向取自用户设置</summary>
        private static char SideOf(BSArea area)
        {
            if (area == BSArea.Buy)
            {
                return 'B';
            }
            if (area == BSArea.Sell)
            {
                return 'S';
            }
            SaleCategory category;
            ConfigTool.GetNodeInUserConfig(out category);
            return category.KnockAreaCategory;
        }

        private static void AddRow(Grid grid, string label, string value)
        {
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var name = new TextBlock { Text = label, Margin = new Thickness(0, 2, 12, 2) };
            var text = new TextBlock { Text = value, Margin = new Thickness(0, 2, 0, 2) };
            Grid.SetRow(name, row);
            Grid.SetRow(text, row);
            Grid.SetColumn(text, 1);
            grid.Children.Add(name);
            grid.Children.Add(text);
        }
    }
}
