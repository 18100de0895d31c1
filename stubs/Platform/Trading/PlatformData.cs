// Stand-in for the platform's data feed and login: reads a JSON data file (markets, symbols with
// five levels and minute bars, ETFs with constituents, constant lists, accounts with positions,
// shareholder ids and fees) into the quotation centre, the constants and the account centre.
// Property names in the file are the classes' own; a name the loader does not know is an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Cubic.Account;
using Cubic.Account.Position;
using Cubic.GlobalInfo;
using Cubic.Quotation;
using Cubic.Quotation.ChartBase;
using Cubic.Trade;

namespace Cubic
{
    public static class PlatformData
    {
        private static readonly string[] LevelNames = { "BuyPrice", "BuyQty", "SellPrice", "SellQty" };

        /// <summary>读入数据文件（加到已有数据上，同 ServerCode 的合约被替换），返回读入的合约</summary>
        public static List<SymbolBase> Load(string jsonFile)
        {
            List<SymbolBase> symbols = new List<SymbolBase>();
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(jsonFile)))
            {
                JsonElement root = document.RootElement;
                QuotationCenter quotes = QuotationCenter.QuotCenter;
                foreach (JsonElement json in Array(root, "Markets"))
                {
                    MarketInfo market = new MarketInfo();
                    Fill(market, json, "TradingTimes");
                    market.TradingTimes.AddRange(Array(json, "TradingTimes").Select(x => TimeSpan.Parse(x.GetString())));
                    quotes.Markets.Add(market);
                }
                JsonElement consts;
                if (root.TryGetProperty("GlobalConsts", out consts))
                {
                    // "类别": [["id", "显示名"], ...]
                    foreach (JsonProperty category in consts.EnumerateObject())
                    {
                        foreach (JsonElement item in category.Value.EnumerateArray())
                        {
                            GlobalConst.Add(new GlobalConst { Category = category.Name, InteriorId = item[0].GetString(), DisplayName = item[1].GetString() });
                        }
                    }
                }
                foreach (JsonElement json in Array(root, "Symbols"))
                {
                    SymbolBase symbol = ReadSymbol(new SymbolBase(), json);
                    quotes.AddSymbol(symbol);
                    symbols.Add(symbol);
                }
                foreach (JsonElement json in Array(root, "ETFs"))
                {
                    ETFSymbol etf = (ETFSymbol)ReadSymbol(new ETFSymbol(), json);
                    foreach (JsonElement item in Array(json, "Constituents"))
                    {
                        ETFConstituent constituent = new ETFConstituent();
                        Fill(constituent, item);
                        etf.Constituents.Add(constituent);
                    }
                    quotes.AddSymbol(etf);
                    symbols.Add(etf);
                }
                foreach (JsonElement json in Array(root, "Accounts"))
                {
                    AccountCenter.Instance.AccountInfos.Add(ReadAccount(json));
                }
            }
            return symbols;
        }

        /// <summary>清空行情、账户、常量及交易服务的委托和套利（测试用）</summary>
        public static void Clear()
        {
            QuotationCenter.QuotCenter.Clear();
            lock (AccountCenter.Instance.AccountInfos)
            {
                AccountCenter.Instance.AccountInfos.Clear();
            }
            GlobalConst.Clear();
            TradeServer.Instance.Clear();
        }

        /// <summary>五档写成数组 "BuyPrice": [买一..买五]；分钟线 "MinuteBars": [["09:30", 开, 高, 低, 收, 量], ...]</summary>
        private static SymbolBase ReadSymbol(SymbolBase symbol, JsonElement json)
        {
            Fill(symbol, json, "BuyPrice", "BuyQty", "SellPrice", "SellQty", "MinuteBars", "Constituents");
            symbol.Market = QuotationCenter.QuotCenter.GetMarket(symbol.ExchID);
            foreach (string name in LevelNames)
            {
                List<JsonElement> levels = Array(json, name);
                for (int i = 0; i < levels.Count; i++)
                {
                    PropertyInfo property = typeof(SymbolBase).GetProperty(name + (i + 1));
                    property.SetValue(symbol, Value(property.PropertyType, levels[i]), null);
                }
            }
            DateTime day = symbol.Market == null ? DateTime.Today : symbol.Market.Now.Date;
            foreach (JsonElement bar in Array(json, "MinuteBars"))
            {
                symbol.MinuteBars.Add(new ChartItem
                {
                    OccurTime = day + TimeSpan.Parse(bar[0].GetString()),
                    OpenPrice = bar[1].GetDouble(),
                    HighPrice = bar[2].GetDouble(),
                    LowPrice = bar[3].GetDouble(),
                    ClosePrice = bar[4].GetDouble(),
                    Volume = bar[5].GetInt64()
                });
            }
            return symbol;
        }

        /// <summary>账户："MainRegIDs": {"0": "...", "1": "..."}，"Positions" 与 "Fees" 为对象数组</summary>
        private static AccountInfo ReadAccount(JsonElement json)
        {
            AccountInfo account = new AccountInfo();
            Fill(account, json, "MainRegIDs", "Positions", "Fees");
            JsonElement regIds;
            if (json.TryGetProperty("MainRegIDs", out regIds))
            {
                foreach (JsonProperty regId in regIds.EnumerateObject())
                {
                    account.Account.MainRegIDs[regId.Name[0]] = regId.Value.GetString();
                }
            }
            SAcctPosition positions = (SAcctPosition)account.Account.Position;
            foreach (JsonElement item in Array(json, "Positions"))
            {
                SPositionRecord record = positions.GetRecord(item.GetProperty("StkID").GetString(), item.GetProperty("ExchID").GetString()[0]);
                Fill(record, item);
            }
            foreach (JsonElement item in Array(json, "Fees"))
            {
                FeeData fee = new FeeData();
                Fill(fee, item);
                account.Account.Fees.Add(fee);
            }
            return account;
        }

        private static List<JsonElement> Array(JsonElement json, string name)
        {
            JsonElement array;
            return json.TryGetProperty(name, out array) ? array.EnumerateArray().ToList() : new List<JsonElement>();
        }

        /// <summary>按同名公共属性赋值；skip 中的名字由调用方处理</summary>
        private static void Fill(object target, JsonElement json, params string[] skip)
        {
            foreach (JsonProperty item in json.EnumerateObject())
            {
                if (skip.Contains(item.Name))
                {
                    continue;
                }
                PropertyInfo property = target.GetType().GetProperty(item.Name);
                if (property == null || !property.CanWrite)
                {
                    throw new InvalidDataException("数据文件中的未知字段: " + target.GetType().Name + "." + item.Name);
                }
                property.SetValue(target, Value(property.PropertyType, item.Value), null);
            }
        }

        private static object Value(Type type, JsonElement json)
        {
            if (type == typeof(string))
            {
                return json.GetString();
            }
            if (type == typeof(char))
            {
                return json.GetString()[0];
            }
            if (type == typeof(double))
            {
                return json.GetDouble();
            }
            if (type == typeof(long))
            {
                return json.GetInt64();
            }
            if (type == typeof(int))
            {
                return json.GetInt32();
            }
            if (type == typeof(bool))
            {
                return json.GetBoolean();
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, json.GetString());
            }
            throw new InvalidDataException("数据文件不支持的字段类型: " + type.Name);
        }
    }
}
