/*
 * Shows a vertical five-level quote for one symbol in a WPF window, turning each quote update into
 * star widths for bar columns. The constructor loads the XAML and, only on the main thread outside
 * design mode, reads the user config and listens for market status changes. OnFirstActived
 * resolves SymbolId into a SymbolBase, subscribes its quote fields through the SubscribeProxy and
 * draws once. Each Init or Update callback then runs SymbolCallback on the dispatcher, which sets
 * one buy/sell ratio width and ten depth widths. The commands open order windows or pass a clicked
 * price or strategy id to the main window, and OnDispose undoes the subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CRootGUI.Common;
using CRootGUI.Common.Commands;
using Cubic.Business;
using Cubic.Config.User;
using Cubic.Connection;
using Cubic.Quotation;
using Cubic.Wizard;
using CRootGUI.Common.Utils;
using ETFArbitragingWindow.Model;

namespace ETFArbitragingWindow
{
  /// <summary>
  /// 垂直五档窗口客户端
  /// </summary>
  public class FundBS5 : WindowBase
  {

    #region 界面标示控制

    /// <summary>
    /// 买力
    /// </summary>
    public static readonly DependencyProperty WidthRateProperty =
        DependencyProperty.Register("WidthRate", typeof(GridLength), typeof(FundBS5), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// 买力
    /// </summary>
    public GridLength WidthRate
    {
      // Star width of the buy/sell ratio bar. It defaults to 0 star, is reset to 1 star on a
      // symbol switch or at PreClose, and is otherwise InnerVolume divided by OuterVolume.
      get { return (GridLength)GetValue(WidthRateProperty); }
      set { SetValue(WidthRateProperty, value); }
    }

    /// <summary>
    /// 卖5力
    /// </summary>
    public static readonly DependencyProperty WidthRate1Property =
        DependencyProperty.Register("WidthRate1", typeof(GridLength), typeof(FundBS5), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// 卖5力
    /// </summary>
    public GridLength WidthRate1
    {
      // SymbolCallback assigns WidthRate1 to WidthRate5 from SellQty5 down to SellQty1, and
      // WidthRate6 to WidthRate10 from BuyQty1 up to BuyQty5. Each value is a star width derived
      // from that level's quantity and the largest of the ten.
      get { return (GridLength)GetValue(WidthRate1Property); }
      set { SetValue(WidthRate1Property, value); }
    }

    /// <summary>
    /// 卖4力
    /// </summary>
    public static readonly DependencyProperty WidthRate2Property =
        DependencyProperty.Register("WidthRate2", typeof(GridLength), typeof(FundBS5), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// 卖4力
    /// </summary>
    public GridLength WidthRate2
    {
      get { return (GridLength)GetValue(WidthRate2Property); }
      set { SetValue(WidthRate2Property, value); }
    }

    /// <summary>
    /// 卖3力
    /// </summary>
    public static readonly DependencyProperty WidthRate3Property =
        DependencyProperty.Register("WidthRate3", typeof(GridLength), typeof(FundBS5), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// 卖3力
    /// </summary>
    public GridLength WidthRate3
    {
      get { return (GridLength)GetValue(WidthRate3Property); }
      set { SetValue(WidthRate3Property, value); }
    }

    /// <summary>
    /// 卖2力
    /// </summary>
    public static readonly DependencyProperty WidthRate4Property =
        DependencyProperty.Register("WidthRate4", typeof(GridLength), typeof(FundBS5), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// 卖2力
    /// </summary>
    public GridLength WidthRate4
    {
      get { return (GridLength)GetValue(WidthRate4Property); }
      set { SetValue(WidthRate4Property, value); }
    }

    /// <summary>
    /// 卖1力
    /// </summary>
    public static readonly DependencyProperty WidthRate5Property =
        DependencyProperty.Register("WidthRate5", typeof(GridLength), typeof(FundBS5), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// 卖1力
    /// </summary>
    public GridLength WidthRate5
    {
      get { return (GridLength)GetValue(WidthRate5Property); }
      set { SetValue(WidthRate5Property, value); }
    }

    /// <summary>买1力
    /// </summary>
    public static readonly DependencyProperty WidthRate6Property =
        DependencyProperty.Register("WidthRate6", typeof(GridLength), typeof(FundBS5), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// 买1力
    /// </summary>
    public GridLength WidthRate6
    {
      // Buy side begins here, with the level closest to the spread first, mirroring the sell
      // side's order.
      get { return (GridLength)GetValue(WidthRate6Property); }
      set { SetValue(WidthRate6Property, value); }
    }

    /// <summary>
    /// 买2力
    /// </summary>
    public static readonly DependencyProperty WidthRate7Property =
        DependencyProperty.Register("WidthRate7", typeof(GridLength), typeof(FundBS5), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// 买2力
    /// </summary>
    public GridLength WidthRate7
    {
      get { return (GridLength)GetValue(WidthRate7Property); }
      set { SetValue(WidthRate7Property, value); }
    }

    /// <summary>
    /// 买3力
    /// </summary>
    public static readonly DependencyProperty WidthRate8Property =
        DependencyProperty.Register("WidthRate8", typeof(GridLength), typeof(FundBS5), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// 买3力
    /// </summary>
    public GridLength WidthRate8
    {
      get { return (GridLength)GetValue(WidthRate8Property); }
      set { SetValue(WidthRate8Property, value); }
    }

    /// <summary>
    /// 买4力
    /// </summary>
    public static readonly DependencyProperty WidthRate9Property =
        DependencyProperty.Register("WidthRate9", typeof(GridLength), typeof(FundBS5), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// 买4力
    /// </summary>
    public GridLength WidthRate9
    {
      get { return (GridLength)GetValue(WidthRate9Property); }
      set { SetValue(WidthRate9Property, value); }
    }

    /// <summary>
    /// 买5力
    /// </summary>
    public static readonly DependencyProperty WidthRate10Property =
        DependencyProperty.Register("WidthRate10", typeof(GridLength), typeof(FundBS5), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// 买5力
    /// </summary>
    public GridLength WidthRate10
    {
      get { return (GridLength)GetValue(WidthRate10Property); }
      set { SetValue(WidthRate10Property, value); }
    }

    /// <summary>
    /// Char copy of MyConfig.BuyAreaCategory for binding. It stays a space until OnFirstActived or
    /// a config change copies the setting in.
    /// </summary>
    public static readonly DependencyProperty BuyAreaFlagProperty =
        DependencyProperty.Register("BuyAreaFlag", typeof(char), typeof(FundBS5), new FrameworkPropertyMetadata(' ', FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    public char BuyAreaFlag
    {
      get { return (char)GetValue(BuyAreaFlagProperty); }
      set { SetValue(BuyAreaFlagProperty, value); }
    }

    public static readonly DependencyProperty SellAreaFlagProperty =
        DependencyProperty.Register("SellAreaFlag", typeof(char), typeof(FundBS5), new FrameworkPropertyMetadata(' ', FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// Copied from MyConfig.SellAreaCategory at the same moments as BuyAreaFlag.
    /// </summary>
    public char SellAreaFlag
    {
      get { return (char)GetValue(SellAreaFlagProperty); }
      set { SetValue(SellAreaFlagProperty, value); }
    }

    public static readonly DependencyProperty KnockAreaFlagProperty =
        DependencyProperty.Register("KnockAreaFlag", typeof(char), typeof(FundBS5), new FrameworkPropertyMetadata(' ', FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));
    /// <summary>
    /// Copied from MyConfig.KnockAreaCategory at the same moments as BuyAreaFlag.
    /// </summary>
    public char KnockAreaFlag
    {
      get { return (char)GetValue(KnockAreaFlagProperty); }
      set { SetValue(KnockAreaFlagProperty, value); }
    }


    #endregion

    /// <summary>
    /// 配置文件
    /// </summary>
    SaleCategory MyConfig;

    /// <summary>
    /// Static fields are initialised before any instance, so SubscribeFields is already filled when
    /// this proxy is built. OnDispose sets the proxy to null after disposing it.
    /// </summary>
    SubscribeProxy SP = new SubscribeProxy(SubscribeFields);

    /// <summary>
    /// 初始化垂直五档报价控件
    /// </summary>
    public FundBS5()
    {

      // Runs before the early return, so the layout still loads in the designer and off the main
      // thread.
      Application.LoadComponent(this, CRootGUI.Common.Helpers.XamlHelper.GetRelativeUri("FundBS5.xaml", UriKind.Relative));


      // When this returns early, MyConfig stays null and no market event is hooked. This is why
      // OnFirstActived, MyConfig_PropertyChanged and OnDispose all check MyConfig for null.
      if (CRootGUI.Common.Helpers.ViewHelper.IsInDesignMode || !ApplicaionHelper.IsInMainThread)
        return;

      // Fills MyConfig through the out parameter from the user config node.
      Cubic.Config.ConfigTool.GetNodeInUserConfig(out MyConfig);
      // This handler and the market status handler below are removed again in OnDispose.
      MyConfig.PropertyChanged += MyConfig_PropertyChanged;

      // 公告更新
      QuotationCenter.QuotCenter.MarketStatusChangedEvent += new EventHandler<MarketStatusChangedArgs>(Market_MarketStatusChangedEvent);
    }

    #region 属性

    /// <summary>代码标识属性设置和获取</summary>
    /// <value>5档行情控件代码标识属性设置和获取</value>
    public string SymbolId
    {
      // Holds the code string that FundBS5_SymbolIdChanged resolves through
      // QuotationCenter.GetSymbol into Symbol.
      get { return (string)GetValue(SymbolIdProperty); }
      set { SetValue(SymbolIdProperty, value); }
    }

    /// <summary>
    /// 代码变化事件
    /// </summary>
    public event PropertyChangedHandler SymbolIdChanged;

    /// <summary>
    /// Defaults to null. Until a code is set, GetSymbol receives null and FundBS5_SymbolIdChanged
    /// returns at its first check.
    /// </summary>
    public static readonly DependencyProperty SymbolIdProperty = DependencyProperty.Register("SymbolId", typeof(string), typeof(FundBS5), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));


    /// <summary>
    /// 标的信息属性设置和获取
    /// </summary>
    public Cubic.Quotation.SymbolBase Symbol
    {
      // Set in the shown code only by FundBS5_SymbolIdChanged. SymbolCallback compares it by
      // reference to drop updates that belong to an earlier symbol.
      get { return (Cubic.Quotation.SymbolBase)GetValue(SymbolProperty); }
      set { SetValue(SymbolProperty, value); }
    }

    /// <summary>
    /// 标的信息属性
    /// </summary>
    public static readonly DependencyProperty SymbolProperty =
        DependencyProperty.Register("Symbol", typeof(SymbolBase), typeof(FundBS5), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));

    #endregion

    #region 事件

    /// <summary>
    /// 激活子窗口
    /// </summary>
    protected override void OnFirstActived()
    {
      // Base activation runs before the symbol is resolved and the subscription starts.
      base.OnFirstActived();

      // 关心标识代码变化
      SymbolIdChanged += FundBS5_SymbolIdChanged;
      // Called directly once, because a SymbolId set before activation raises no event for this
      // handler. The quote subscription therefore starts at first activation, not at construction.
      FundBS5_SymbolIdChanged();
      // Null when the constructor returned early, in which case the three flags keep their space
      // defaults.
      if (MyConfig != null)
      {
        //这里更新配置文件
        BuyAreaFlag = MyConfig.BuyAreaCategory;
        SellAreaFlag = MyConfig.SellAreaCategory;
        KnockAreaFlag = MyConfig.KnockAreaCategory;
      }
    }

    /// <summary>触发事件
    /// 交易品种订阅逻辑
    /// </summary>
    /// <param name="source"></param>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public override void OnTrigger(TriggerInfo source, string name, object value)
    {
      
      //切换合约
      if (name == "SymbolID" && value != null)
      {
        
        //判断当前的合约
        Cubic.Quotation.SymbolBase symbol = Cubic.Business.BusinessCenter.QuotationCenter.GetSymbol(value.ToString());
        //选择期货产品时不能切换
        if (symbol != null && symbol.SymbolType != 0)
          return;
      }
      // A SymbolID trigger naming a known symbol whose SymbolType is nonzero returns before this
      // line, so the window keeps its current symbol. Unknown codes, a null value and other
      // trigger names all reach the base.
      base.OnTrigger(source, name, value);
    }

    /// <summary>
    /// Unhooks both events taken in the constructor and releases the quote subscription after base
    /// cleanup.
    /// </summary>
    public override void OnDispose()
    {
      base.OnDispose();

      if (MyConfig != null)
      {
        MyConfig.PropertyChanged -= MyConfig_PropertyChanged;
      }

      // The IsDisposed check and the null assignment make a second OnDispose call skip the proxy.
      if (SP != null && !SP.IsDisposed)
      {
        SP.Dispose();
        SP = null;
      }
      // 公告更新
      QuotationCenter.QuotCenter.MarketStatusChangedEvent -= Market_MarketStatusChangedEvent;
    }

    #endregion

    /// <summary>
    /// Reacts to any property change on the config, whatever its name, by recopying all three
    /// category flags.
    /// </summary>
    void MyConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (MyConfig != null)
      {
        //这里更新配置文件
        BuyAreaFlag = MyConfig.BuyAreaCategory;
        SellAreaFlag = MyConfig.SellAreaCategory;
        KnockAreaFlag = MyConfig.KnockAreaCategory;
      }
    }

    #region 事件响应函数

    /// <summary>
    /// 代码标识属性设置和获取变化事件响应函数
    /// </summary>
    void FundBS5_SymbolIdChanged()
    {
      // Resolves the code held in SymbolId.
      Cubic.Quotation.SymbolBase symbol = Cubic.Business.BusinessCenter.QuotationCenter.GetSymbol(SymbolId);
      // An unknown code keeps the old symbol, subscription and bars. The same reference also
      // returns, so re-setting the current code does not resubscribe or reset the bars.
      if (symbol == null || symbol == Symbol)
        return;

      // Drops the previous symbol's subscriptions before Symbol changes, so the proxy carries only
      // one symbol at a time.
      SP.UnSubscribeAll();

      Symbol = symbol;
      if (Symbol == null)
        return;

      // A newly chosen symbol starts with a 1-star ratio bar and empty depth bars until its
      // quantities arrive.
      WidthRate = new GridLength(1, GridUnitType.Star);
      WidthRate1 = new GridLength(0, GridUnitType.Star);
      WidthRate2 = new GridLength(0, GridUnitType.Star);
      WidthRate3 = new GridLength(0, GridUnitType.Star);
      WidthRate4 = new GridLength(0, GridUnitType.Star);
      WidthRate5 = new GridLength(0, GridUnitType.Star);
      WidthRate6 = new GridLength(0, GridUnitType.Star);
      WidthRate7 = new GridLength(0, GridUnitType.Star);
      WidthRate8 = new GridLength(0, GridUnitType.Star);
      WidthRate9 = new GridLength(0, GridUnitType.Star);
      WidthRate10 = new GridLength(0, GridUnitType.Star);

      // Both the initial snapshot and later changes go to SP_Update. The handlers are assigned
      // before SubscribeAsync so that the first callback is not missed.
      SP.Init = SP_Update;
      SP.Update = SP_Update;
      SP.SubscribeAsync(Symbol, null);

      // Draws at once from the values Symbol already holds, without waiting for the asynchronous
      // subscription.
      SymbolCallback(Symbol);
    }

    /// <summary>
    /// 公告更新
    /// </summary>
    void Market_MarketStatusChangedEvent(object sender, MarketStatusChangedArgs e)
    {
      // Dependency properties can only be set on the thread that owns them, so the body runs
      // synchronously through the dispatcher.
      CommonDispatcher.Dispatcher.Invoke(new Action(() =>
      {
        /*
         * 临近收盘时，重置买卖力度显示。
         */
        if (Symbol != null)
        {

          // Acts only when this symbol's own market enters PreClose, and applies the same reset as
          // a symbol switch. Other markets and other statuses are ignored.
          if (Symbol.Market == e.Market && e.Market.Status == MarketStatus.PreClose)
          {
            WidthRate = new GridLength(1, GridUnitType.Star);
            WidthRate1 = new GridLength(0, GridUnitType.Star);
            WidthRate2 = new GridLength(0, GridUnitType.Star);
            WidthRate3 = new GridLength(0, GridUnitType.Star);
            WidthRate4 = new GridLength(0, GridUnitType.Star);
            WidthRate5 = new GridLength(0, GridUnitType.Star);
            WidthRate6 = new GridLength(0, GridUnitType.Star);
            WidthRate7 = new GridLength(0, GridUnitType.Star);
            WidthRate8 = new GridLength(0, GridUnitType.Star);
            WidthRate9 = new GridLength(0, GridUnitType.Star);
            WidthRate10 = new GridLength(0, GridUnitType.Star);

          }
        }
      }));
    }

    /// <summary>
    /// Turns one symbol's volumes and ten queue quantities into the eleven star widths. It is
    /// called right after a symbol switch and on every proxy callback.
    /// </summary>
    void SymbolCallback(SymbolBase symb)
    {
      // Proxy callbacks may come from a worker thread, so the width updates are run on the
      // dispatcher.
      CommonDispatcher.Dispatcher.Invoke(new Action(() =>
      {
        // Drops a callback for a symbol that was replaced before the dispatcher ran it.
        if (Symbol != symb)
          return;
        // 获取代码信息对象
        SymbolBase sy = Symbol.Clone() as SymbolBase;
        // Null when Clone returns something other than a SymbolBase; in that case no width
        // changes.
        if (sy != null)
        {
          // 买量
          if (sy.OuterVolume != 0)
          {
            // Adding 0.0 forces floating-point division. For example, InnerVolume 300 and
            // OuterVolume 200 give 1.5 star.
            WidthRate = new GridLength((sy.InnerVolume + 0.0) / sy.OuterVolume, GridUnitType.Star);
          }
          else
          {
            // OuterVolume zero would divide by zero, so the bar falls back to 1 star.
            WidthRate = new GridLength(1, GridUnitType.Star);
          }

          // The largest of the ten queue quantities, taken as a long. All ten depth bars are
          // scaled against this one value.
          long max = Math.Max(sy.SellQty1, Math.Max(sy.SellQty2, Math.Max(sy.SellQty3, Math.Max(sy.SellQty4, Math.Max(sy.SellQty5, Math.Max(sy.BuyQty1, Math.Max(sy.BuyQty2, Math.Max(sy.BuyQty3, Math.Max(sy.BuyQty4, sy.BuyQty5)))))))));

          // When the largest quantity is zero, the ten depth widths are left as they were.
          if (max != 0)
          {

            // 卖五
            if (1 - (sy.SellQty5 + 0.0) / max > 0)
            {
              // With r = q/max, the width r/(1-r) equals q/(max-q), and next to a 1-star share
              // that gives exactly r of the total. For example, max 800 and SellQty5 200 give r
              // 0.25 and width 0.333, and 0.333/1.333 = 0.25.
              WidthRate1 = new GridLength((sy.SellQty5 + 0.0) / max / (1 - (sy.SellQty5 + 0.0) / max), GridUnitType.Star);
            }
            else
            {
              // Reached when this level is the maximum, where the formula would divide by zero. A
              // width of 1000 stands in, and 1000/1001 is nearly the whole share.
              WidthRate1 = new GridLength(1000, GridUnitType.Star);
            }

            // 卖四
            if (1 - (sy.SellQty4 + 0.0) / max > 0)
            {
              // Same formula as level five: q/(max-q), or 1000 when SellQty4 is the maximum.
              WidthRate2 = new GridLength((sy.SellQty4 + 0.0) / max / (1 - (sy.SellQty4 + 0.0) / max), GridUnitType.Star);
            }
            else
            {
              WidthRate2 = new GridLength(1000, GridUnitType.Star);
            }

            // 卖三
            if (1 - (sy.SellQty3 + 0.0) / max > 0)
            {
              WidthRate3 = new GridLength((sy.SellQty3 + 0.0) / max / (1 - (sy.SellQty3 + 0.0) / max), GridUnitType.Star);
            }
            else
            {
              WidthRate3 = new GridLength(1000, GridUnitType.Star);
            }

            // 卖二
            if (1 - (sy.SellQty2 + 0.0) / max > 0)
            {
              WidthRate4 = new GridLength((sy.SellQty2 + 0.0) / max / (1 - (sy.SellQty2 + 0.0) / max), GridUnitType.Star);
            }
            else
            {
              WidthRate4 = new GridLength(1000, GridUnitType.Star);
            }

            // 卖一
            if (1 - (sy.SellQty1 + 0.0) / max > 0)
            {
              WidthRate5 = new GridLength((sy.SellQty1 + 0.0) / max / (1 - (sy.SellQty1 + 0.0) / max), GridUnitType.Star);
            }
            else
            {
              WidthRate5 = new GridLength(1000, GridUnitType.Star);
            }

            // 买一
            if (1 - (sy.BuyQty1 + 0.0) / max > 0)
            {
              // Buy levels use the same max as the sell levels, so bar lengths compare across both
              // sides. For example, BuyQty1 400 with max 800 gives 1 star.
              WidthRate6 = new GridLength((sy.BuyQty1 + 0.0) / max / (1 - (sy.BuyQty1 + 0.0) / max), GridUnitType.Star);
            }
            else
            {
              WidthRate6 = new GridLength(1000, GridUnitType.Star);
            }

            // 买二
            if (1 - (sy.BuyQty2 + 0.0) / max > 0)
            {
              WidthRate7 = new GridLength((sy.BuyQty2 + 0.0) / max / (1 - (sy.BuyQty2 + 0.0) / max), GridUnitType.Star);
            }
            else
            {
              WidthRate7 = new GridLength(1000, GridUnitType.Star);
            }

            // 买三
            if (1 - (sy.BuyQty3 + 0.0) / max > 0)
            {
              WidthRate8 = new GridLength((sy.BuyQty3 + 0.0) / max / (1 - (sy.BuyQty3 + 0.0) / max), GridUnitType.Star);
            }
            else
            {
              WidthRate8 = new GridLength(1000, GridUnitType.Star);
            }

            // 买四
            if (1 - (sy.BuyQty4 + 0.0) / max > 0)
            {
              WidthRate9 = new GridLength((sy.BuyQty4 + 0.0) / max / (1 - (sy.BuyQty4 + 0.0) / max), GridUnitType.Star);
            }
            else
            {
              WidthRate9 = new GridLength(1000, GridUnitType.Star);
            }

            // 买五
            if (1 - (sy.BuyQty5 + 0.0) / max > 0)
            {
              WidthRate10 = new GridLength((sy.BuyQty5 + 0.0) / max / (1 - (sy.BuyQty5 + 0.0) / max), GridUnitType.Star);
            }
            else
            {
              WidthRate10 = new GridLength(1000, GridUnitType.Star);
            }
          }
        }
      }));

    }

    /// <summary>
    /// Static list handed to every SubscribeProxy instance. SymbolCallback reads InnerVolume,
    /// OuterVolume and the ten quantities, and the prices and limit prices are subscribed alongside
    /// them.
    /// </summary>
    private static SymbolField[] SubscribeFields = { SymbolField.FundChange5Vol, 
      SymbolField.UpLimitPrice, SymbolField.DownLimitPrice, SymbolField.InnerVolume, SymbolField.OuterVolume,
      SymbolField.BuyPrice1, SymbolField.BuyPrice2, 
          SymbolField.BuyPrice3, SymbolField.BuyPrice4, SymbolField.BuyPrice5, SymbolField.BuyQty1, 
          SymbolField.BuyQty2, SymbolField.BuyQty3, SymbolField.BuyQty4, SymbolField.BuyQty5,

      SymbolField.SellPrice1, SymbolField.SellPrice2, SymbolField.SellPrice3, SymbolField.SellPrice4,
          SymbolField.SellPrice5, SymbolField.SellQty1, SymbolField.SellQty2, SymbolField.SellQty3,
          SymbolField.SellQty4, SymbolField.SellQty5};


    /// <summary>
    /// The sender is passed on as the updated symbol. A sender that is not a SymbolBase becomes
    /// null, and SymbolCallback's reference check then drops it whenever Symbol is set.
    /// </summary>
    private void SP_Update(object sender, UpdateEventArgs e)
    {
      SymbolCallback(sender as SymbolBase);
    }

    #endregion
    #region 命令
    /// <summary>
    /// 买入委托
    /// </summary>
    public ICommand BuyOrder { get { return new DelegateCommand<double>((double price) => { if (Symbol != null) { OrderWindow.Show(Symbol.ServerCode, price, true, BSArea.Buy, this); } }); } }

    /// <summary>
    /// 卖出委托
    /// </summary>
    public ICommand SellOrder { get { return new DelegateCommand<double>((double price) => { if (Symbol != null) { OrderWindow.Show(Symbol.ServerCode, price, true, BSArea.Sell, this); } }); } }

    /// <summary>
    /// 切换基金价格的计算策略
    /// </summary>
    public ICommand ChangeFundPriceStrategyCommand { get
    { return new DelegateCommand<string>((string strategyId) =>
      {
        // Each read of the property builds a new command. Without a main window instance, the
        // strategy id is ignored.
        if (GlobalInfo.MainWindowInstance != null)
          GlobalInfo.MainWindowInstance.ChangeFundPriceStrategy(strategyId);
      }); } }
    
    /// <summary>
    /// Passes the clicked price to the main window's ChangeFundPrice. A new DelegateCommand is
    /// created on each get.
    /// </summary>
    public ICommand ChangePriceCommond
    {
      get { return new DelegateCommand<double>((double price) =>
        {
          // When no main window instance exists, the price is ignored.
          if (GlobalInfo.MainWindowInstance != null)
            GlobalInfo.MainWindowInstance.ChangeFundPrice(price);
        }); }
    }

    /// <summary>
    /// 对手价委托
    /// </summary>
    public ICommand KnockOrder { get { return new DelegateCommand<double>((double price) => { if (Symbol != null) { OrderWindow.Show(Symbol.ServerCode, price, true, BSArea.Arbitrage, this); } }); } }
    #endregion
  }
}
