using System.Collections.Generic;
using System.Linq;
using Forguncy.StandIn;
using GrapeCity.Forguncy.Plugin;
using UserManagementCommands.Commands;
using UserManagementCommands.Editors;
using Xunit;

namespace UserManagementCommands.Tests
{
    public class EditorViewModelsTests
    {
        /// <summary>
        /// Builds a column info; without further arguments it is a normal text column.
        /// </summary>
        static TableColumnInfo Column(string name, ForguncyTableColumnType type = ForguncyTableColumnType.Text, TableColumnKind kind = TableColumnKind.Normal)
            => new TableColumnInfo { ColumnName = name, ColumnType = type, ColumnKind = kind };

        /// <summary>
        /// Orgs has two normal text columns, a number column and a calculated text column; Members
        /// has one text column and a yes/no column; Report is a view. The asserts below show which
        /// of these each view model offers.
        /// </summary>
        readonly StandInBuilderCommandContext _context = new StandInBuilderCommandContext(new List<TableInfo>
        {
            new TableInfo
            {
                TableName = "Orgs", TableType = ForguncyTableType.Database,
                Columns = { Column("Path"), Column("Name"), Column("Total", ForguncyTableColumnType.Number), Column("Label", kind: TableColumnKind.Calculated) }
            },
            new TableInfo
            {
                TableName = "Members", TableType = ForguncyTableType.System,
                Columns = { Column("User"), Column("Leader", ForguncyTableColumnType.YesNo) }
            },
            new TableInfo { TableName = "Report", TableType = ForguncyTableType.View, Columns = { Column("Path") } }
        });

        [Fact]
        public void SaveRolesViewModelListsTablesAndColumnsBuildsAndLoadsTheCommand()
        {
            var viewModel = new SaveRolesToTableCommandEditorViewModel(_context) { TableName = "Orgs", RoleNameColumn = "Name" };
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The view "Report" is not offered; of Orgs' columns only the normal text ones appear,
            // so "Total" (number) and "Label" (calculated) are left out.
            Assert.Equal(new[] { "Orgs", "Members" }, viewModel.Tables);
            Assert.Equal(new[] { "Path", "Name" }, viewModel.Columns);
            var command = Assert.IsType<SaveRolesToTableCommand>(viewModel.Command);
            Assert.Equal(("Orgs", "Name"), (command.TableName, command.RoleNameColumn));

            // Choosing another table clears the column picked for the old one and raises
            // PropertyChanged for Columns, so its list is read again.
            viewModel.TableName = "Members";
            Assert.Null(viewModel.RoleNameColumn);
            Assert.Contains("Columns", changed);

            // The object initializer sets Command after the constructor has run, and that loads
            // the command's names into the view model.
            var loaded = new SaveRolesToTableCommandEditorViewModel(_context) { Command = command };
            Assert.Equal(("Orgs", "Name"), (loaded.TableName, loaded.RoleNameColumn));

            // "Gone" is not in the context, so the table loads as null, and its column does too
            // even though "Name" exists in Orgs.
            var missing = new SaveRolesToTableCommandEditorViewModel(_context) { Command = new SaveRolesToTableCommand { TableName = "Gone", RoleNameColumn = "Name" } };
            Assert.Null(missing.TableName);
            Assert.Null(missing.RoleNameColumn);
        }

        [Fact]
        public void SaveOrganizationsViewModelListsTablesAndColumnsBuildsAndLoadsTheCommand()
        {
            // Several roles share one column here; the test only needs the names to round-trip,
            // not to differ.
            var viewModel = new SaveOrganizationsToTableCommandEditorViewModel(_context)
            {
                OrganizationTableName = "Orgs", OrganizationPathColumn = "Path", ParentOrganizationPathColumn = "Path",
                OrganizationNameColumn = "Name", OrganizationLevelNameColumn = "Name",
                OrganizationMemberTableName = "Members", MemberUserNameColumn = "User", MemberOrganizationPathColumn = "User",
                MemberIsLeaderColumn = "Leader", MemberOrganizationRoleColumn = "User"
            };

            Assert.Equal(new[] { "Orgs", "Members" }, viewModel.OrganizationTables);
            Assert.Equal(new[] { "Path", "Name" }, viewModel.OrganizationColumns);
            // For Members, only the text column "User" is offered; the yes/no column "Leader"
            // appears in the separate bool list below.
            Assert.Equal(new[] { "User" }, viewModel.OrganizationMemberColumns);
            Assert.Equal(new[] { "Leader" }, viewModel.OrganizationBoolMemberColumns);

            var command = Assert.IsType<SaveOrganizationsToTableCommand>(viewModel.Command);
            var loaded = new SaveOrganizationsToTableCommandEditorViewModel(_context) { Command = command };
            // All ten names must survive building a command and loading it into a new view model.
            Assert.Equal(Names(command), Names((SaveOrganizationsToTableCommand)loaded.Command));
            Assert.Equal("Leader", loaded.MemberIsLeaderColumn);

            // new string[4] is four nulls: choosing Orgs as the member table clears all four
            // member columns, and choosing Members as the organization table clears all four
            // organization columns.
            viewModel.OrganizationMemberTableName = "Orgs";
            Assert.Equal(new string[4], new[] { viewModel.MemberUserNameColumn, viewModel.MemberOrganizationPathColumn, viewModel.MemberIsLeaderColumn, viewModel.MemberOrganizationRoleColumn });
            viewModel.OrganizationTableName = "Members";
            Assert.Equal(new string[4], new[] { viewModel.OrganizationPathColumn, viewModel.ParentOrganizationPathColumn, viewModel.OrganizationNameColumn, viewModel.OrganizationLevelNameColumn });

            // The command built above is changed after "loaded" was made from it; with the
            // organization table unknown, that table and its columns load as null while the member
            // table, which still exists, loads as before.
            command.OrganizationTableName = "Gone";
            var missing = new SaveOrganizationsToTableCommandEditorViewModel(_context) { Command = command };
            Assert.Null(missing.OrganizationTableName);
            Assert.Null(missing.OrganizationPathColumn);
            Assert.Equal("Members", missing.OrganizationMemberTableName);
        }

        /// <summary>
        /// Lists the ten table and column names in a fixed order so two commands can be compared
        /// with one array assert.
        /// </summary>
        static string[] Names(SaveOrganizationsToTableCommand c) => new[]
        {
            c.OrganizationTableName, c.OrganizationPathColumn, c.ParentOrganizationPathColumn, c.OrganizationNameColumn, c.OrganizationLevelNameColumn,
            c.OrganizationMemberTableName, c.MemberUserNameColumn, c.MemberOrganizationPathColumn, c.MemberIsLeaderColumn, c.MemberOrganizationRoleColumn
        };
    }
}
