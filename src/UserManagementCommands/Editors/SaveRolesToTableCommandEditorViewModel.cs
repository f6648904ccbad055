/*
 * Backs the save-roles-to-table editor with one table choice and one role-name column choice, both
 * drawn from the builder's table metadata. Changing the table clears the column and notifies the
 * column list. The Command property converts between these two values and a command object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonUtilities;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using UserManagementCommands.Commands;

namespace UserManagementCommands.Editors
{
    public class SaveRolesToTableCommandEditorViewModel : PropertyChangedObjectBase
    {
        private readonly IBuilderCommandContext _context;

        private string _tableName;

        private string _roleNameColumn;

        public SaveRolesToTableCommandEditorViewModel(IBuilderCommandContext context)
        {
            _context = context;
        }
        public Command Command
        {
            get
            {
                // Each read creates a new command from the current two values.
                return new SaveRolesToTableCommand
                {
                    TableName = this.TableName,
                    RoleNameColumn = this.RoleNameColumn,
                };
            }

            set
            {
                if (!(value is SaveRolesToTableCommand oldCommand)) return;
                // A saved table that is not among the current System and Database tables, or is
                // null, restores nothing, not even the column.
                if (!Tables.Contains(oldCommand.TableName)) return;
                // The table is set first because its setter clears RoleNameColumn when the name
                // changes.
                this.TableName = oldCommand.TableName;
                this.RoleNameColumn = oldCommand.RoleNameColumn;
            }
        }

        public string TableName
        {
            get => _tableName;
            set
            {
                if (_tableName != value)
                {
                    _tableName = value;
                    // Clearing here makes sure a column chosen for the old table never stays
                    // selected for the new one.
                    RoleNameColumn = null;
                    OnPropertyChanged("Columns");
                    OnPropertyChanged("TableName");
                }
            }
        }

        public string RoleNameColumn
        {
            get => _roleNameColumn;
            set
            {
                if (_roleNameColumn != value)
                {
                    _roleNameColumn = value;
                    OnPropertyChanged("RoleNameColumn");
                }
            }
        }

        public IEnumerable<string> Tables
            => from t in _context.EnumAllTableInfos()
                where t.TableType == ForguncyTableType.System || t.TableType == ForguncyTableType.Database
                select t.TableName;

        /// <summary>
        /// Normal Text columns of the matching table, or null when the table is not found.
        /// </summary>
        public IEnumerable<string> Columns
            => _context.EnumAllTableInfos().FirstOrDefault(i => i.TableName == TableName)?.Columns
               ?.Where(i => i.ColumnKind == TableColumnKind.Normal && i.ColumnType == ForguncyTableColumnType.Text)
               .Select(i => i.ColumnName);
    }
}
