// Stands in for the Forguncy host's API: the plug-in attributes, table infos and table references.
using System;
using System.Collections.Generic;

namespace GrapeCity.Forguncy.Plugin
{
    [AttributeUsage(AttributeTargets.Class)]
    public class IconAttribute : Attribute
    {
        public IconAttribute(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class OrderWeightAttribute : Attribute
    {
        public OrderWeightAttribute(int weight)
        {
            Weight = weight;
        }

        public int Weight { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FormulaPropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ListPropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WindowsIgnorePropertyAttribute : Attribute
    {
    }

    public enum ForguncyTableType
    {
        System,
        Database,
        View
    }

    public enum TableColumnKind
    {
        Normal,
        Calculated
    }

    public enum ForguncyTableColumnType
    {
        Text,
        YesNo,
        Number
    }

    public class TableInfo
    {
        public string TableName { get; set; }
        public ForguncyTableType TableType { get; set; }
        public List<TableColumnInfo> Columns { get; set; } = new List<TableColumnInfo>();
    }

    public class TableColumnInfo
    {
        public string ColumnName { get; set; }
        public TableColumnKind ColumnKind { get; set; }
        public ForguncyTableColumnType ColumnType { get; set; }
    }

    public class LocationIndicator
    {
    }

    public class LocatedObject<T>
    {
        public LocatedObject(T obj, LocationIndicator location)
        {
            Object = obj;
            Location = location;
        }

        public T Object { get; }
        public LocationIndicator Location { get; }
    }

    public class TableCheckInfo
    {
        public TableCheckInfo(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }
        public List<string> ColumnNames { get; set; } = new List<string>();
    }

    public interface IReferenceTable
    {
        IEnumerable<LocatedObject<TableCheckInfo>> GetTableInfo(LocationIndicator location);
        void RenameTableName(string oldName, string newName);
        void RenameTableColumnName(string tableName, string oldName, string newName);
    }
}
