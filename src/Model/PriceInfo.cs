/*
 * Holds bindable pricing choices: flags for whether a buy or sell price is used, four strategy
 * strings for buying and selling stocks and the fund, and explicit fund buy and sell prices. Every
 * setter returns early when the new value equals the current one; otherwise it stores the value
 * and raises PropertyChanged with its own property name, so bound views update only on real
 * changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ETFArbitragingWindow.Annotations;

namespace ETFArbitragingWindow.Model
{
    /// <summary>
    /// 交易价格封装
    /// </summary>
    public class PriceInfo : INotifyPropertyChanged
    {
        private bool _isBuyPrice;
        /// <summary>
        /// All four strategies start as "AT" rather than null, so a view bound to them shows that
        /// value before anything is assigned.
        /// </summary>
        private string _buyStkPriceStrategy = "AT";
        private string _sellStkPriceStrategy = "AT";
        private string _buyFundPriceStrategy = "AT";
        private string _sellFundPriceStrategy = "AT";

        private double _buyFundPrice;
        private double _sellFundPrice;
        private bool _isSellPrice;


        public bool IsBuyPrice
        {
            get { return _isBuyPrice; }
            set
            {
                // Without this check, every repeated assignment would raise PropertyChanged again.
                if (value.Equals(_isBuyPrice))
                {
                    return;
                }
                _isBuyPrice = value;
                OnPropertyChanged();
            }
        }

        public bool IsSellPrice
        {
            get { return _isSellPrice; }
            set
            {
                if (value.Equals(_isSellPrice))
                {
                    return;
                }
                _isSellPrice = value;
                OnPropertyChanged();
            }
        }

        public string BuyStkPriceStrategy
        {
            get { return _buyStkPriceStrategy; }
            set
            {
                // String == compares contents, so assigning an equal string from another instance
                // raises no notification.
                if (value == _buyStkPriceStrategy)
                {
                    return;
                }
                _buyStkPriceStrategy = value;
                OnPropertyChanged();

            }
        }

        public string SellStkPriceStrategy
        {
            get { return _sellStkPriceStrategy; }
            set
            {
                if (value == _sellStkPriceStrategy)
                {
                    return;
                }
                _sellStkPriceStrategy = value;
                OnPropertyChanged();
            }
        }

        public string BuyFundPriceStrategy
        {
            get { return _buyFundPriceStrategy; }
            set
            {
                if (value == _buyFundPriceStrategy)
                {
                    return;
                }
                _buyFundPriceStrategy = value;
                OnPropertyChanged();
            }
        }

        public string SellFundPriceStrategy
        {
            get { return _sellFundPriceStrategy; }
            set
            {
                if (value == _sellFundPriceStrategy)
                {
                    return;
                }
                _sellFundPriceStrategy = value;
                OnPropertyChanged();
            }
        }

        public double BuyFundPrice
        {
            get { return _buyFundPrice; }
            set
            {
                // Double == treats NaN as unequal to itself, so assigning NaN notifies on every
                // set, while 0.0 and -0.0 count as equal.
                if (value == _buyFundPrice)
                {
                    return;
                }
                _buyFundPrice = value;
                OnPropertyChanged();
            }
        }

        public double SellFundPrice
        {
            get { return _sellFundPrice; }
            set
            {
                if (value == _sellFundPrice)
                {
                    return;
                }
                _sellFundPrice = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot leave a null delegate to invoke. CallerMemberName
            // supplies the calling setter's name.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
