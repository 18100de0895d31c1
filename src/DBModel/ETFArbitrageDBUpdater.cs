/*
 * Registers the local database schema for the arbitrage window with the shared
 * DBPartUpdater<Database> registry. The static constructor first gives this type an empty action
 * list and version 0. It then appends three table-creation statements, for operation records,
 * price-axis settings and opportunity records, in that order.
 */
namespace ETFArbitragingWindow.DBModel
{
    using System.Collections.Generic;
    using CRootGUI.Common.Database;

    /// <summary>
    /// 本地持久化数据表更新器
    /// </summary>
    public class ETFArbitrageDBUpdater : DBUpdater
    {
        static ETFArbitrageDBUpdater()
        {
            DBPartUpdater<Database>.Actions[typeof(ETFArbitrageDBUpdater)] = new List<UpdateAction>();
            DBPartUpdater<Database>.Versions[typeof(ETFArbitrageDBUpdater)] = 0;

            //建表操作记录
            DBPartUpdater<Database>.AddUpdateAction(typeof(ETFArbitrageDBUpdater), @"CREATE TABLE OperatingRecord(
ArbitrageNo int NOT NULL,
OptTime datetime NOT NULL,
CodeInfo string NOT NULL,
Operating int NOT NULL,
InternalAccountID long NOT NULL,
AccountID TEXT NOT NULL,
PRIMARY KEY (OptTime)
);");

            //价格轴修改记录
            DBPartUpdater<Database>.AddUpdateAction(typeof(ETFArbitrageDBUpdater), @"CREATE TABLE PriceInfo(
SymbolID string NOT NULL,
IsBuyPrice bool NOT NULL,
SellFundPrice double NOT NULL,
BuyFundPrice double NOT NULL,
BuyStkPriceStrategy string  NULL,
SellStkPriceStrategy string  NULL,
BuyFundPriceStrategy string  NULL,
SellFundPriceStrategy string  NULL,
PRIMARY KEY (SymbolID)
);");

            //机会记录表
            DBPartUpdater<Database>.AddUpdateAction(typeof(ETFArbitrageDBUpdater), @"CREATE TABLE OPPORTUNE(
OPPORTUNETIME DATETIME NOT NULL,
DPFLAG INT NOT NULL
);");
        }
    }
}
