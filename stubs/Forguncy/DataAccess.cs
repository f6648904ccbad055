// Stands in for the Forguncy host's API: the server's data access to the app's tables.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ForguncyDataAccess
{
    public class BindingInfo
    {
        public BindingInfo()
        {
        }

        public BindingInfo(string tableName, string columnName)
        {
            TableName = tableName;
            ColumnName = columnName;
        }

        public string TableName { get; set; }
        public string ColumnName { get; set; }
    }

    public class ColumnValuePair
    {
        public string ColumnName { get; set; }
        public object Value { get; set; }
        public object SqlCondition { get; set; }
    }

    public class GeneralCESqlCondition
    {
        public GeneralCESqlCondition(BindingInfo column, object value)
        {
            Column = column;
            Value = value;
        }

        public BindingInfo Column { get; }
        public object Value { get; }
    }

    public class TextCESqlCondition : GeneralCESqlCondition
    {
        public TextCESqlCondition(BindingInfo column, string value) : base(column, value)
        {
        }
    }

    public enum RelationType
    {
        And,
        Or
    }

    public class RelationSqlCondition
    {
        public object Condition1 { get; set; }
        public object Condition2 { get; set; }
        public RelationType RelationType { get; set; } = RelationType.And;
    }

    public interface IDataAccess
    {
        Task<List<Dictionary<object, object>>> GetTableDataAsync(string tableName, IEnumerable<object> columns, object sqlCondition = null, string orderByColumn = null, int? topCount = null);
        Task AddTableDataAsync(string tableName, Dictionary<string, object> values);
        Task UpdateTableDataAsync(string tableName, ColumnValuePair key, Dictionary<string, object> values);
        Task DeleteTableDataAsync(string tableName, ColumnValuePair key);
        string GetConnectionString(string tableName);
        void BeginTransaction(string connectionString);
        void CommitTransaction(string connectionString);
        void RollbackTransaction(string connectionString);
    }
}
