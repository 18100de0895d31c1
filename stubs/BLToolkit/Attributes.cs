// Stand-in for BLToolkit's mapping and validation attributes (BLToolkit.DataAccess.PrimaryKeyAttribute,
// BLToolkit.Validation.RequiredAttribute), written from the DB model classes that use them.
using System;

namespace BLToolkit.DataAccess
{
    /// <summary>标记表主键列；order 为复合主键中的次序</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }
}

namespace BLToolkit.Validation
{
    /// <summary>标记不可为空的列（映射为 NOT NULL）</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RequiredAttribute : Attribute
    {
    }
}
