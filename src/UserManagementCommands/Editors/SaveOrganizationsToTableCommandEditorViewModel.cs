/*
 * Backs the editor for the save-organizations-to-table command by holding the chosen organization
 * table, the chosen member table and the column picked for each of their fields. It also converts
 * these choices to and from the command object. The two groups work the same way: changing a table
 * name clears that group's column choices and raises change notifications for the column lists.
 * Those lists are recomputed from the builder's table metadata on each read. The Command setter
 * restores a saved command one group at a time, and the getter copies the current choices into a
 * new command.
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
    public class SaveOrganizationsToTableCommandEditorViewModel : PropertyChangedObjectBase
    {
        /// <summary>
        /// Builder context that every list property below uses as its source of table and column
        /// metadata; it is only read, never replaced.
        /// </summary>
        private readonly IBuilderCommandContext _context;

        /// <summary>
        /// Selected organization table; the four organization column fields below only make sense
        /// for this table and are cleared whenever it changes.
        /// </summary>
        private string _organizationTableName;

        private string _organizationNameColumn;

        private string _organizationPathColumn;

        private string _parentOrganizationPathColumn;

        private string _organizationLevelNameColumn;

        /// <summary>
        /// Selected member table; the four member column fields below belong to it and are cleared
        /// whenever it changes.
        /// </summary>
        private string _organizationMemberTableName;

        private string _memberUserNameColumn;

        private string _memberOrganizationPathColumn;

        private string _memberIsLeaderColumn;

        private string _memberOrganizationRoleColumn;

        public SaveOrganizationsToTableCommandEditorViewModel(IBuilderCommandContext context)
        {
            _context = context;
        }
        public Command Command
        {
            get
            {
                // Each read builds a fresh command from the ten current values, so later edits to
                // the view model do not change a command that was already returned.
                return new SaveOrganizationsToTableCommand
                { 
                    MemberIsLeaderColumn = MemberIsLeaderColumn,
                    MemberOrganizationPathColumn = MemberOrganizationPathColumn,
                    MemberOrganizationRoleColumn = MemberOrganizationRoleColumn,
                    MemberUserNameColumn = MemberUserNameColumn,
                    OrganizationLevelNameColumn = OrganizationLevelNameColumn,
                    OrganizationMemberTableName = OrganizationMemberTableName,
                    OrganizationNameColumn = OrganizationNameColumn,
                    OrganizationPathColumn = OrganizationPathColumn,
                    OrganizationTableName = OrganizationTableName,
                    ParentOrganizationPathColumn = ParentOrganizationPathColumn,
                };
            }

            set
            {
                // Any other command type, including null, leaves the view model unchanged.
                if (!(value is SaveOrganizationsToTableCommand saveOrganizationsToTableCommand)) return;

                // OrganizationTables is a deferred query, so each Contains call below enumerates
                // the builder's table list again; a saved name that no longer exists, or is null,
                // fails the check and that whole group is skipped.
                var tableNames = OrganizationTables;

                // 将其中的属性依次进行赋值
                if (tableNames.Contains(saveOrganizationsToTableCommand.OrganizationTableName))
                {
                    // The table name must be assigned before its columns, because its setter
                    // clears the columns when the name changes; assigning the columns first would
                    // lose them.
                    OrganizationTableName = saveOrganizationsToTableCommand.OrganizationTableName;
                    OrganizationLevelNameColumn = saveOrganizationsToTableCommand.OrganizationLevelNameColumn;
                    OrganizationNameColumn = saveOrganizationsToTableCommand.OrganizationNameColumn;
                    OrganizationPathColumn = saveOrganizationsToTableCommand.OrganizationPathColumn;
                    ParentOrganizationPathColumn = saveOrganizationsToTableCommand.ParentOrganizationPathColumn;
                }

                // Checked separately from the organization group: a command whose organization
                // table still exists but whose member table was removed restores only the five
                // organization values and leaves the member values as they were.
                if (tableNames.Contains(saveOrganizationsToTableCommand.OrganizationMemberTableName))
                {
                    OrganizationMemberTableName = saveOrganizationsToTableCommand.OrganizationMemberTableName;
                    MemberIsLeaderColumn = saveOrganizationsToTableCommand.MemberIsLeaderColumn;
                    MemberOrganizationPathColumn = saveOrganizationsToTableCommand.MemberOrganizationPathColumn;
                    MemberOrganizationRoleColumn = saveOrganizationsToTableCommand.MemberOrganizationRoleColumn;
                    MemberUserNameColumn = saveOrganizationsToTableCommand.MemberUserNameColumn;
                }
            }
        }

        public string OrganizationTableName
        {
            get => _organizationTableName;
            set
            {
                // Equal values are ignored, so assigning the current table again keeps the chosen
                // columns and raises no notifications.
                if (_organizationTableName != value)
                {
                    _organizationTableName = value;
                    OrganizationNameColumn = null;
                    OrganizationPathColumn = null;
                    ParentOrganizationPathColumn = null;
                    OrganizationLevelNameColumn = null;
                    // Raised so that views bound to the column list read it again for the new
                    // table.
                    OnPropertyChanged("OrganizationColumns");
                    OnPropertyChanged("OrganizationTableName");
                }
            }
        }

        public string OrganizationNameColumn
        {
            get => _organizationNameColumn;
            set
            {
                if (_organizationNameColumn != value)
                {
                    _organizationNameColumn = value;
                    OnPropertyChanged("OrganizationNameColumn");
                }
            }
        }

        public string OrganizationPathColumn
        {
            get => _organizationPathColumn;
            set
            {
                if (_organizationPathColumn != value)
                {
                    _organizationPathColumn = value;
                    OnPropertyChanged("OrganizationPathColumn");
                }
            }
        }

        public string ParentOrganizationPathColumn
        {
            get => _parentOrganizationPathColumn;
            set
            {
                if (_parentOrganizationPathColumn != value)
                {
                    _parentOrganizationPathColumn = value;
                    OnPropertyChanged("ParentOrganizationPathColumn");
                }
            }
        }

        public string OrganizationLevelNameColumn
        {
            get => _organizationLevelNameColumn;
            set
            {
                if (_organizationLevelNameColumn != value)
                {
                    _organizationLevelNameColumn = value;
                    OnPropertyChanged("OrganizationLevelNameColumn");
                }
            }
        }

        public string OrganizationMemberTableName
        {
            get => _organizationMemberTableName;
            set
            {
                // Same rule as the organization table: an unchanged name keeps the four member
                // columns.
                if (_organizationMemberTableName != value)
                {
                    _organizationMemberTableName = value;
                    MemberIsLeaderColumn = null;
                    MemberOrganizationPathColumn = null;
                    MemberOrganizationRoleColumn = null;
                    MemberUserNameColumn = null;
                    // The member table feeds two lists, its Text columns and its YesNo columns, so
                    // both are notified.
                    OnPropertyChanged("OrganizationMemberColumns");
                    OnPropertyChanged("OrganizationBoolMemberColumns");
                    OnPropertyChanged("OrganizationMemberTableName");
                }
            }
        }

        public string MemberUserNameColumn
        {
            get => _memberUserNameColumn;
            set
            {
                if (_memberUserNameColumn != value)
                {
                    _memberUserNameColumn = value;
                    OnPropertyChanged("MemberUserNameColumn");
                }
            }
        }

        public string MemberOrganizationPathColumn
        {
            get => _memberOrganizationPathColumn;
            set
            {
                if (_memberOrganizationPathColumn != value)
                {
                    _memberOrganizationPathColumn = value;
                    OnPropertyChanged("MemberOrganizationPathColumn");
                }
            }
        }

        public string MemberIsLeaderColumn
        {
            get => _memberIsLeaderColumn;
            set
            {
                if (_memberIsLeaderColumn != value)
                {
                    _memberIsLeaderColumn = value;
                    OnPropertyChanged("MemberIsLeaderColumn");
                }
            }
        }

        public string MemberOrganizationRoleColumn
        {
            get => _memberOrganizationRoleColumn;
            set
            {
                if (_memberOrganizationRoleColumn != value)
                {
                    _memberOrganizationRoleColumn = value;
                    OnPropertyChanged("MemberOrganizationRoleColumn");
                }
            }
        }

        /// <summary>
        /// Names of System and Database tables only, evaluated against the context again on every
        /// enumeration.
        /// </summary>
        public IEnumerable<string> OrganizationTables
            => from t in _context.EnumAllTableInfos()
                where t.TableType == ForguncyTableType.System || t.TableType == ForguncyTableType.Database
                select t.TableName;

        /// <summary>
        /// Normal Text columns of the first table whose name matches OrganizationTableName; yields
        /// null rather than an empty list when no such table exists or it has no column collection.
        /// </summary>
        public IEnumerable<string> OrganizationColumns
            => _context.EnumAllTableInfos().FirstOrDefault(i => i.TableName == OrganizationTableName)?.Columns
                ?.Where(i => i.ColumnKind == TableColumnKind.Normal && i.ColumnType == ForguncyTableColumnType.Text)
                .Select(i => i.ColumnName);

        public IEnumerable<string> OrganizationMemberColumns
            => _context.EnumAllTableInfos().FirstOrDefault(i => i.TableName == OrganizationMemberTableName)?.Columns
                ?.Where(i => i.ColumnKind == TableColumnKind.Normal && i.ColumnType == ForguncyTableColumnType.Text)
                .Select(i => i.ColumnName);
        /// <summary>
        /// Same lookup as OrganizationMemberColumns, but it keeps YesNo columns instead of Text
        /// ones.
        /// </summary>
        public IEnumerable<string> OrganizationBoolMemberColumns
            => _context.EnumAllTableInfos().FirstOrDefault(i => i.TableName == OrganizationMemberTableName)?.Columns
                ?.Where(i => i.ColumnKind == TableColumnKind.Normal && i.ColumnType == ForguncyTableColumnType.YesNo)
                .Select(i => i.ColumnName);

    }
}
