// Stand-in for BLToolkit's LINQ data-modification extensions (BLToolkit.Data.Linq): Delete, Insert
// and InsertOrUpdate on a table, each handed on to linq2db's LinqExtensions.
using System;
using System.Linq.Expressions;

namespace BLToolkit.Data.Linq
{
    public static class LinqExtensions
    {
        /// <summary>删除表中所有行，返回删除行数</summary>
        public static int Delete<T>(this Table<T> target) where T : class
        {
            return LinqToDB.LinqExtensions.Delete(target.Source);
        }

        /// <summary>删除满足条件的行，返回删除行数</summary>
        public static int Delete<T>(this Table<T> target, Expression<Func<T, bool>> predicate) where T : class
        {
            return LinqToDB.LinqExtensions.Delete(target.Source, predicate);
        }

        /// <summary>按 setter 的成员初始化插入一行</summary>
        public static int Insert<T>(this Table<T> target, Expression<Func<T>> setter) where T : class
        {
            return LinqToDB.LinqExtensions.Insert(target.Source, setter);
        }

        /// <summary>按主键插入，主键已存在时按 onDuplicateKeyUpdate 更新</summary>
        public static int InsertOrUpdate<T>(this Table<T> target, Expression<Func<T>> insertSetter, Expression<Func<T, T>> onDuplicateKeyUpdate) where T : class
        {
            return LinqToDB.LinqExtensions.InsertOrUpdate(target.Source, insertSetter, onDuplicateKeyUpdate);
        }
    }
}
