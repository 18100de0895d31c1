// Stand-in for BLToolkit's LINQ table (BLToolkit.Data.Linq.Table<T>), handing on to a linq2db table.
// The DB model classes carry no column attributes: every public property is a column, and the
// BLToolkit attributes are read by TableMapping's metadata reader (key and NOT NULL).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using LinqToDB;
using LinqToDB.Mapping;
using LinqToDB.Metadata;

namespace BLToolkit.Data.Linq
{
    /// <summary>一张表的查询入口：IQueryable，语句由 linq2db 生成</summary>
    public class Table<T> : IQueryable<T> where T : class
    {
        private readonly ITable<T> _table;

        public Table(IDataContext dataContext)
        {
            _table = dataContext.GetTable<T>();
        }

        internal ITable<T> Source
        {
            get { return _table; }
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return _table.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return _table.Provider; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _table.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>映射方案：把 BLToolkit 的 PrimaryKey/Required 读成 linq2db 的主键/非空</summary>
    public static class TableMapping
    {
        private static readonly MappingSchema _schema = CreateSchema();

        public static MappingSchema MappingSchema
        {
            get { return _schema; }
        }

        private static MappingSchema CreateSchema()
        {
            var schema = new MappingSchema("BLToolkit");
            schema.AddMetadataReader(new AttributeReader());
            return schema;
        }

        private sealed class AttributeReader : IMetadataReader
        {
            public MappingAttribute[] GetAttributes(Type type)
            {
                return new MappingAttribute[0];
            }

            public MappingAttribute[] GetAttributes(Type type, MemberInfo memberInfo)
            {
                var result = new List<MappingAttribute>();
                var key = memberInfo.GetCustomAttribute<DataAccess.PrimaryKeyAttribute>();
                if (key != null)
                {
                    result.Add(new LinqToDB.Mapping.PrimaryKeyAttribute(key.Order));
                }
                if (memberInfo.IsDefined(typeof(Validation.RequiredAttribute)))
                {
                    result.Add(new NotNullAttribute());
                }
                return result.ToArray();
            }

            public MemberInfo[] GetDynamicColumns(Type type)
            {
                return new MemberInfo[0];
            }

            public string GetObjectID()
            {
                return "BLToolkit.AttributeReader";
            }
        }
    }
}
