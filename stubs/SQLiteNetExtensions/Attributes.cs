// Stand-in for SQLiteNetExtensions (not served here): the relationship attributes the models carry.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType) { ForeignType = foreignType; }
        public Type ForeignType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        protected RelationshipAttribute(string foreignKey = null, string inverseForeignKey = null)
        {
            ForeignKey = foreignKey;
            InverseForeignKey = inverseForeignKey;
        }

        public string ForeignKey { get; private set; }
        public string InverseForeignKey { get; private set; }
        public CascadeOperation CascadeOperations { get; set; }
        /// <summary>
        /// No operation in this stub reads ReadOnly, so read-only relationships are still written,
        /// unlike SQLiteNetExtensions, which leaves relationships marked ReadOnly out of its
        /// writes.
        /// </summary>
        public bool ReadOnly { get; set; }

        public bool IsCascadeInsert => CascadeOperations.HasFlag(CascadeOperation.CascadeInsert);
        public bool IsCascadeDelete => CascadeOperations.HasFlag(CascadeOperation.CascadeDelete);
    }

    public class OneToManyAttribute : RelationshipAttribute
    {
        public OneToManyAttribute(string inverseForeignKey = null) : base(null, inverseForeignKey) { }
    }

    public class ManyToOneAttribute : RelationshipAttribute
    {
        public ManyToOneAttribute(string foreignKey = null) : base(foreignKey) { }
    }

    public class OneToOneAttribute : RelationshipAttribute
    {
        public OneToOneAttribute(string foreignKey = null) : base(foreignKey) { }
    }

    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType) { IntermediateType = intermediateType; }
        public Type IntermediateType { get; private set; }
    }
}
