// Stand-in for the trading platform's local database layer (CRootGUI.Common.Database): schema update
// steps registered by a plug-in's updater type, a pool over one SQLite file, the ambient connection
// that GetConnection opens, and the model base whose Records table works on it. SQL goes through
// linq2db over Microsoft.Data.Sqlite; no WPF type is named here, so tests can use it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BLToolkit.Data.Linq;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using Microsoft.Data.Sqlite;

namespace CRootGUI.Common.Database
{
    /// <summary>平台主库：作为 DBPartUpdater 的类型参数，表示更新步骤登记在主库名下</summary>
    public abstract class Database
    {
    }

    /// <summary>一步结构更新：版本号与 SQL</summary>
    public class UpdateAction
    {
        public UpdateAction(int version, string sql)
        {
            Version = version;
            Sql = sql;
        }

        public int Version { get; private set; }

        public string Sql { get; private set; }
    }

    /// <summary>各更新器类型登记的更新步骤（按登记次序编号 1, 2, ...）</summary>
    public static class DBPartUpdater<T>
    {
        private static readonly Dictionary<Type, List<UpdateAction>> _actions = new Dictionary<Type, List<UpdateAction>>();
        private static readonly Dictionary<Type, int> _versions = new Dictionary<Type, int>();

        public static Dictionary<Type, List<UpdateAction>> Actions
        {
            get { return _actions; }
        }

        /// <summary>各更新器已登记的最高版本</summary>
        public static Dictionary<Type, int> Versions
        {
            get { return _versions; }
        }

        /// <summary>登记下一步（owner 的 Actions 与 Versions 已由其静态构造函数建好）</summary>
        public static void AddUpdateAction(Type owner, string sql)
        {
            int version = _versions[owner] + 1;
            _actions[owner].Add(new UpdateAction(version, sql));
            _versions[owner] = version;
        }
    }

    /// <summary>插件的结构更新器基类；子类在静态构造函数里登记更新步骤</summary>
    public class DBUpdater
    {
        private const string VersionTable = "DBVersion";

        /// <summary>对库执行 updaterType 登记而尚未执行的步骤，逐步记下版本</summary>
        internal static void Update(Type updaterType, DataConnection db)
        {
            RuntimeHelpers.RunClassConstructor(updaterType.TypeHandle);
            db.Execute("CREATE TABLE IF NOT EXISTS " + VersionTable + "(Part TEXT PRIMARY KEY, Version INT NOT NULL)");
            string part = updaterType.FullName;
            int applied = db.Execute<int>("SELECT IFNULL(MAX(Version), 0) FROM " + VersionTable + " WHERE Part = @part",
                new DataParameter("part", part));
            foreach (UpdateAction action in DBPartUpdater<Database>.Actions[updaterType].Where(a => a.Version > applied))
            {
                using (DataConnectionTransaction transaction = db.BeginTransaction())
                {
                    db.Execute(action.Sql);
                    db.Execute("INSERT OR REPLACE INTO " + VersionTable + "(Part, Version) VALUES(@part, @version)",
                        new DataParameter("part", part), new DataParameter("version", action.Version));
                    transaction.Commit();
                }
            }
        }
    }

    /// <summary>一个 SQLite 文件的连接池</summary>
    public class DBConnectionPool : IDisposable
    {
        private readonly string _connectionString;

        // 明文 SQLite：Microsoft.Data.Sqlite 不带加密，平台的库密码在此不用
        internal DBConnectionPool(string file)
        {
            _connectionString = new SqliteConnectionStringBuilder { DataSource = file, Pooling = true }.ToString();
        }

        /// <summary>打开连接；释放前它是本线程的当前连接</summary>
        public DBConnection GetConnection()
        {
            return new DBConnection(Open());
        }

        /// <summary>执行更新器登记的结构更新</summary>
        internal void Update(Type updaterType)
        {
            using (DataConnection db = Open())
            {
                DBUpdater.Update(updaterType, db);
            }
        }

        private DataConnection Open()
        {
            return new DataConnection(new DataOptions()
                .UseSQLite(_connectionString, SQLiteProvider.Microsoft)
                .UseMappingSchema(TableMapping.MappingSchema));
        }

        public void Dispose()
        {
            // 关掉池里闲置的连接，释放文件
            using (var connection = new SqliteConnection(_connectionString))
            {
                SqliteConnection.ClearPool(connection);
            }
        }
    }

    /// <summary>本线程的当前连接，using 结束时交还</summary>
    public class DBConnection : IDisposable
    {
        [ThreadStatic]
        private static DBConnection _current;

        private readonly DataConnection _db;

        internal DBConnection(DataConnection db)
        {
            _db = db;
            _current = this;
        }

        /// <summary>当前连接的数据上下文；没有打开的连接时抛出</summary>
        internal static DataConnection CurrentDataContext
        {
            get
            {
                if (_current == null)
                {
                    throw new InvalidOperationException("没有打开的数据库连接：请先 DBConnectionPool.GetConnection()");
                }
                return _current._db;
            }
        }

        public void Dispose()
        {
            _current = null;
            _db.Dispose();
        }
    }

    /// <summary>数据表模型基类：Records 为当前连接上的表</summary>
    public class ModelBase<T> where T : class
    {
        public static Table<T> Records
        {
            get { return new Table<T>(DBConnection.CurrentDataContext); }
        }
    }
}
