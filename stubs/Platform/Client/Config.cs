// Stand-in for the trading platform's configuration (Cubic.Config, Cubic.Config.Parameter,
// Cubic.Config.User): XML-serialised config objects saved under the data folder, and the two
// config nodes the plug-in reads. No WPF type is named here.
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using InternalDevInterface;

namespace Cubic.Config
{
    /// <summary>应用配置根：XmlSerializer 读写，Save 写回载入时的文件</summary>
    public class AppConfigRoot
    {
        internal string FilePath { get; set; }

        public void Save()
        {
            XmlFile.Write(FilePath, this);
        }
    }

    /// <summary>平台配置节点：取自 "数据目录/类型名.xml"，没有文件时取默认值</summary>
    public static class ConfigTool
    {
        public static void GetNodeInUserConfig<T>(out T node) where T : class, new()
        {
            node = GetNode<T>();
        }

        public static void GetNodeInGloabalParaConfig<T>(out T node) where T : class, new()
        {
            node = GetNode<T>();
        }

        private static T GetNode<T>() where T : class, new()
        {
            return XmlFile.ReadOrCreate<T>(Path.Combine(InternalDevPlatformProxyProvider.DataFolder, typeof(T).Name + ".xml"));
        }
    }

    internal static class XmlFile
    {
        internal static T ReadOrCreate<T>(string file) where T : class, new()
        {
            if (!File.Exists(file))
            {
                return new T();
            }
            using (FileStream stream = File.OpenRead(file))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        internal static void Write(string file, object value)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(folder);
            using (FileStream stream = File.Create(file))
            {
                new XmlSerializer(value.GetType()).Serialize(stream, value);
            }
        }
    }
}

namespace Cubic.Config.Parameter
{
    /// <summary>撤单参数</summary>
    public class WithdrawSetting
    {
        public WithdrawSetting()
        {
            WithdrawTimeout = 5;
        }

        /// <summary>自动撤补的撤单等待时间（秒）</summary>
        public int WithdrawTimeout { get; set; }
    }
}

namespace Cubic.Config.User
{
    /// <summary>
    /// 五档行情的点击方式：每个区域点击后开出的委托方向，'B' 买入、'S' 卖出。
    /// 默认点买盘（买一~买五）卖出、点卖盘买入、点成交区买入
    /// </summary>
    public class SaleCategory : INotifyPropertyChanged
    {
        private char _buyAreaCategory;
        private char _sellAreaCategory;
        private char _knockAreaCategory;

        public SaleCategory()
        {
            _buyAreaCategory = 'S';
            _sellAreaCategory = 'B';
            _knockAreaCategory = 'B';
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public char BuyAreaCategory
        {
            get { return _buyAreaCategory; }
            set
            {
                _buyAreaCategory = value;
                OnPropertyChanged("BuyAreaCategory");
            }
        }

        public char SellAreaCategory
        {
            get { return _sellAreaCategory; }
            set
            {
                _sellAreaCategory = value;
                OnPropertyChanged("SellAreaCategory");
            }
        }

        public char KnockAreaCategory
        {
            get { return _knockAreaCategory; }
            set
            {
                _knockAreaCategory = value;
                OnPropertyChanged("KnockAreaCategory");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
