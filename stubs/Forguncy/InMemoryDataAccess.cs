// Stands in for Forguncy's data access: the app's tables, each a list of rows of column values, kept in
// memory, in one database with one connection string.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ForguncyDataAccess;

namespace Forguncy.StandIn
{
    public class InMemoryDataAccess : IDataAccess
    {
        private const string NullKeyWord = "%Null%";
        private const string ConnectionString = "in-memory";
        private Dictionary<string, List<Dictionary<string, object>>> _snapshot;

        public InMemoryDataAccess(Dictionary<string, List<Dictionary<string, object>>> tables)
        {
            Tables = tables;
        }

        public Dictionary<string, List<Dictionary<string, object>>> Tables { get; }

        public Task<List<Dictionary<object, object>>> GetTableDataAsync(string tableName, IEnumerable<object> columns, object sqlCondition = null, string orderByColumn = null, int? topCount = null)
        {
            var rows = Table(tableName).Where(row => sqlCondition == null || Matches(row, sqlCondition));
            if (orderByColumn != null)
            {
                rows = rows.OrderBy(row => ValueOf(row, orderByColumn));
            }
            if (topCount != null)
            {
                rows = rows.Take(topCount.Value);
            }
            var bindings = columns.Cast<BindingInfo>().ToList();
            return Task.FromResult(rows.Select(row => bindings.ToDictionary(b => (object)b, b => ValueOf(row, b.ColumnName))).ToList());
        }

        public Task AddTableDataAsync(string tableName, Dictionary<string, object> values)
        {
            Table(tableName).Add(new Dictionary<string, object>(values));
            return Task.CompletedTask;
        }

        public Task UpdateTableDataAsync(string tableName, ColumnValuePair key, Dictionary<string, object> values)
        {
            foreach (var row in Table(tableName).Where(row => Matches(row, key)))
            {
                foreach (var value in values)
                {
                    row[value.Key] = value.Value;
                }
            }
            return Task.CompletedTask;
        }

        public Task DeleteTableDataAsync(string tableName, ColumnValuePair key)
        {
            Table(tableName).RemoveAll(row => Matches(row, key));
            return Task.CompletedTask;
        }

        public string GetConnectionString(string tableName)
        {
            Table(tableName);
            return ConnectionString;
        }

        public void BeginTransaction(string connectionString)
        {
            _snapshot = Copy(Tables);
        }

        public void CommitTransaction(string connectionString)
        {
            _snapshot = null;
        }

        public void RollbackTransaction(string connectionString)
        {
            Tables.Clear();
            foreach (var table in _snapshot)
            {
                Tables.Add(table.Key, table.Value);
            }
            _snapshot = null;
        }

        private List<Dictionary<string, object>> Table(string tableName)
        {
            if (tableName == null || !Tables.TryGetValue(tableName, out var rows))
            {
                throw new InvalidOperationException($"The table '{tableName}' does not exist.");
            }
            return rows;
        }

        private static Dictionary<string, List<Dictionary<string, object>>> Copy(Dictionary<string, List<Dictionary<string, object>>> tables)
        {
            return tables.ToDictionary(t => t.Key, t => t.Value.Select(row => new Dictionary<string, object>(row)).ToList());
        }

        private static object ValueOf(Dictionary<string, object> row, string column)
        {
            return row.TryGetValue(column, out var value) ? value : null;
        }

        private static bool Matches(Dictionary<string, object> row, object condition)
        {
            switch (condition)
            {
                case ColumnValuePair pair when pair.SqlCondition != null:
                    return Matches(row, pair.SqlCondition);
                case ColumnValuePair pair:
                    return Equals(ValueOf(row, pair.ColumnName)?.ToString(), pair.Value?.ToString());
                case GeneralCESqlCondition equal when NullKeyWord.Equals(equal.Value):
                    return string.IsNullOrEmpty(ValueOf(row, equal.Column.ColumnName)?.ToString());
                case GeneralCESqlCondition equal:
                    return Equals(ValueOf(row, equal.Column.ColumnName)?.ToString(), equal.Value?.ToString());
                case RelationSqlCondition relation when relation.RelationType == RelationType.Or:
                    return Matches(row, relation.Condition1) || Matches(row, relation.Condition2);
                case RelationSqlCondition relation:
                    return Matches(row, relation.Condition1) && Matches(row, relation.Condition2);
                default:
                    throw new NotSupportedException($"The condition '{condition}' is not supported.");
            }
        }
    }
}
