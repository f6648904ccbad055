/*
 * Checks by reflection that the plug-in assembly's commands carry what the designer needs to list
 * them, and that the two save-to-table commands report the tables and columns they use and follow
 * renames. The first test finds every concrete Command type, fixes their count, requires one
 * shared category, an order weight, an icon present among the assembly's embedded resources and
 * non-empty texts. The other two tests build commands with set names, read GetTableInfo, then call
 * the rename methods and check which properties change.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using UserManagementCommands.Commands;
using Xunit;

namespace UserManagementCommands.Tests
{
    public class DesignerMembersTests
    {
        /// <summary>
        /// The assembly under test, reached through one command type that lives in it.
        /// </summary>
        static readonly Assembly PluginAssembly = typeof(LoginCommand).Assembly;

        [Fact]
        public void EveryCommandShowsInItsCategoryWithIconNameAndPropertyTexts()
        {
            Type[] types;
            // When some types fail to load, the exception's Types array still holds the ones that
            // did load, with null in place of the rest; the null check in the filter below drops
            // those entries.
            try
            {
                types = PluginAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types; // the WPF editors do not load under Mono
            }
            // Only concrete types assignable to Command count; the exact total of 11 means adding
            // or removing a command needs this number changed too.
            var commands = types.Where(t => t != null && typeof(Command).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            Assert.Equal(11, commands.Count);

            // Keeps the keys of the assembly's compiled WPF resource table; WPF stores these as
            // lowercase, URI-escaped relative paths, which is why the icon path below is
            // lowercased and escaped before the lookup.
            var icons = new ResourceReader(PluginAssembly.GetManifestResourceStream("UserManagementCommands.g.resources"))
                .Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
            // GetCustomAttribute gives null for a command without the attribute, which ends the
            // test with a NullReferenceException; Single then fails unless every command names the
            // same category.
            var categories = commands.Select(t => t.GetCustomAttribute<ResourcesCategoryAttribute>().Category).Distinct();
            Assert.False(string.IsNullOrEmpty(categories.Single()));
            foreach (var type in commands)
            {
                Assert.NotNull(type.GetCustomAttribute<OrderWeightAttribute>());
                // Keeps the part of the icon URI after "component/". For a URI ending
                // ";component/Images/A B.png" this gives "Images/A B.png", looked up below as
                // "images/a%20b.png". A URI without "component/" makes the index 1 throw.
                var iconPath = type.GetCustomAttribute<IconAttribute>().Uri.Split(new[] { "component/" }, StringSplitOptions.None)[1];
                Assert.Contains(Uri.EscapeUriString(iconPath.ToLowerInvariant()), icons);
                // Each command must have a parameterless constructor and a non-empty ToString; the
                // type name labels a failure.
                Assert.False(string.IsNullOrEmpty(((Command)Activator.CreateInstance(type)).ToString()), type.Name);
            }

            // ExtendedProperty is checked alongside the commands; a property without the resource
            // attributes passes, since only present attributes must give non-empty texts.
            foreach (var property in commands.Append(typeof(ExtendedProperty)).SelectMany(t => t.GetProperties()))
            {
                var displayName = property.GetCustomAttribute<ResourcesDisplayNameAttribute>();
                if (displayName != null)
                {
                    Assert.False(string.IsNullOrEmpty(displayName.DisplayName), property.Name);
                }
                var description = property.GetCustomAttribute<ResourcesDescriptionAttribute>();
                if (description != null)
                {
                    Assert.False(string.IsNullOrEmpty(description.Description), property.Name);
                }
            }
        }

        [Fact]
        public void SaveRolesReportsItsTableAndFollowsRenames()
        {
            var command = new SaveRolesToTableCommand { TableName = "Roles", RoleNameColumn = "Name" };

            // Single requires exactly one table entry for this command.
            var info = command.GetTableInfo(new LocationIndicator()).Single().Object;
            Assert.Equal("Roles", info.TableName);
            Assert.Equal(new[] { "Name" }, info.ColumnNames);

            // A rename in another table must leave the column alone; had it applied, the column
            // would be "Wrong" and the next rename would no longer match. The column rename comes
            // before the table rename because it is matched by the table's old name, "Roles".
            command.RenameTableColumnName("Other", "Name", "Wrong");
            command.RenameTableColumnName("Roles", "Name", "RoleName");
            command.RenameTableName("Roles", "AppRoles");
            Assert.Equal("AppRoles", command.TableName);
            Assert.Equal("RoleName", command.RoleNameColumn);
        }

        [Fact]
        public void SaveOrganizationsReportsBothTablesAndFollowsRenames()
        {
            var command = new SaveOrganizationsToTableCommand
            {
                OrganizationTableName = "Orgs", OrganizationNameColumn = "Name", OrganizationPathColumn = "Path",
                ParentOrganizationPathColumn = "Parent", OrganizationLevelNameColumn = "Level",
                OrganizationMemberTableName = "Members", MemberUserNameColumn = "User", MemberOrganizationPathColumn = "Path",
                MemberIsLeaderColumn = "Leader", MemberOrganizationRoleColumn = "Role"
            };

            var infos = command.GetTableInfo(new LocationIndicator()).Select(i => i.Object).ToList();
            Assert.Equal(new[] { "Orgs", "Members" }, infos.Select(i => i.TableName));
            // The organization table's columns come in the order name, level, path, parent, not in
            // the order the properties are set above.
            Assert.Equal(new[] { "Name", "Level", "Path", "Parent" }, infos[0].ColumnNames);
            Assert.Equal(new[] { "User", "Path", "Leader", "Role" }, infos[1].ColumnNames);

            // Both tables have a column named "Path"; the rename names the member table, so only
            // the member path column changes and the organization path column stays "Path".
            command.RenameTableColumnName("Members", "Path", "OrgPath");
            Assert.Equal("Path", command.OrganizationPathColumn);
            Assert.Equal("OrgPath", command.MemberOrganizationPathColumn);

            command.RenameTableName("Orgs", "Organizations");
            command.RenameTableName("Members", "OrganizationMembers");
            Assert.Equal("Organizations", command.OrganizationTableName);
            Assert.Equal("OrganizationMembers", command.OrganizationMemberTableName);
        }
    }
}
