// Part of the plain stand-in of the Windows Phone platform: the LINQ to SQL mapping attributes.
namespace System.Data.Linq.Mapping
{
    public abstract class DataAttribute : Attribute
    {
        public string Name { get; set; }
        public string Storage { get; set; }
    }

    /// <summary>
    /// Unlike LINQ to SQL's TableAttribute, this one has no Name property, so no table name can be
    /// given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ColumnAttribute : DataAttribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        public bool CanBeNull { get; set; } = true;
        public string DbType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class AssociationAttribute : DataAttribute
    {
        public string ThisKey { get; set; }
        public string OtherKey { get; set; }
        public bool IsForeignKey { get; set; }
    }
}
