/*
 * Tests that the save-to-table commands make in-memory tables match the roles and organization
 * tree held by an in-memory user service. Each test seeds the shared table dictionary and calls
 * Run, which wraps the service and the tables in an InMemoryServerContext and executes the
 * command. The test then reads the rows back. The tests check that rows missing from the service
 * or with a null key are removed, that missing rows are added, and that matching rows are left as
 * they are. xUnit builds a new class instance for each test, so every test starts from these same
 * fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Forguncy.StandIn;
using GrapeCity.Forguncy.ServerApi;
using UserManagementCommands.Commands;
using Xunit;
using OrganizationInfo = GrapeCity.Forguncy.ServerApi.OrganizationInfo;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace UserManagementCommands.Tests
{
    public class SaveToTableCommandsTests
    {
        /// <summary>
        /// Two roles with no members, and one root organization "Company" that has alice as leader
        /// with role CEO and one sub-organization "Sales" with no members.
        /// </summary>
        readonly InMemoryUserService _server = new InMemoryUserService
        {
            Roles = { ["Managers"] = new List<string>(), ["Staff"] = new List<string>() },
            Organizations =
            {
                new OrganizationInfo
                {
                    Name = "Company", OrganizationLevelName = "公司",
                    OrganizationMembers = { new OrganizationMember { UserName = "alice", IsLeader = true, OrganizationRole = "CEO" } },
                    SubOrganizations = { new OrganizationInfo { Name = "Sales", OrganizationLevelName = "部门" } }
                }
            }
        };

        readonly Dictionary<string, List<Row>> _tables = new Dictionary<string, List<Row>>
        {
            ["Roles"] = new List<Row>(),
            ["Orgs"] = new List<Row>(),
            ["Members"] = new List<Row>()
        };

        Task Run(UserServiceAsyncCommandBase command) => command.ExecuteAsync(new InMemoryServerContext(_server, new InMemoryDataAccess(_tables)));

        /// <summary>
        /// Both the organization table and the member table store an organization path in a column
        /// named "Path".
        /// </summary>
        static SaveOrganizationsToTableCommand SaveOrganizations() => new SaveOrganizationsToTableCommand
        {
            OrganizationTableName = "Orgs", OrganizationPathColumn = "Path", ParentOrganizationPathColumn = "Parent",
            OrganizationNameColumn = "Name", OrganizationLevelNameColumn = "Level",
            OrganizationMemberTableName = "Members", MemberUserNameColumn = "User", MemberOrganizationPathColumn = "Path",
            MemberIsLeaderColumn = "Leader", MemberOrganizationRoleColumn = "Role"
        };

        [Fact]
        public async Task SaveRolesMakesTheColumnHoldExactlyTheServersRoles()
        {
            // "Former" is not a server role and the last row has a null name, so both should be
            // dropped, "Managers" kept and "Staff" added.
            _tables["Roles"].AddRange(new[] { new Row { ["Name"] = "Managers" }, new Row { ["Name"] = "Former" }, new Row { ["Name"] = null } });

            await Run(new SaveRolesToTableCommand { TableName = "Roles", RoleNameColumn = "Name" });

            // The comparison is order-sensitive: the kept "Managers" row is expected ahead of the
            // added "Staff" row.
            Assert.Equal(new[] { "Managers", "Staff" }, _tables["Roles"].Select(r => r["Name"]));
        }

        [Fact]
        public async Task SaveRolesWritesNothingWhenNothingChanged()
        {
            // The rows hold the same names as the server but in a different order and with an
            // extra Id column, so unchanged rows are expected to keep their order and their Id.
            var rows = new List<Row> { new Row { ["Name"] = "Staff", ["Id"] = 1 }, new Row { ["Name"] = "Managers", ["Id"] = 2 } };
            _tables["Roles"].AddRange(rows);

            await Run(new SaveRolesToTableCommand { TableName = "Roles", RoleNameColumn = "Name" });

            Assert.Equal(rows, _tables["Roles"]);
        }

        [Fact]
        public async Task SaveOrganizationsMakesTheTablesHoldTheTreeAndMemberships()
        {
            // The Company level differs from the server's, "Company/Old" has no server
            // counterpart, and one row has a null path.
            _tables["Orgs"].AddRange(new[]
            {
                new Row { ["Path"] = "Company", ["Parent"] = "", ["Name"] = "Company", ["Level"] = "集团" },
                new Row { ["Path"] = "Company/Old", ["Parent"] = "Company", ["Name"] = "Old", ["Level"] = "部门" },
                new Row { ["Path"] = null }
            });
            _tables["Members"].AddRange(new[]
            {
                new Row { ["User"] = "carol", ["Path"] = "Company", ["Leader"] = false, ["Role"] = null },
                new Row { ["User"] = null, ["Path"] = null }
            });

            await Run(SaveOrganizations());

            // A child path is the parent path, "/" and the name; a root organization has an empty
            // parent path.
            Assert.Equal(new[] { "Company||Company|公司", "Company/Sales|Company|Sales|部门" },
                         _tables["Orgs"].Select(r => $"{r["Path"]}|{r["Parent"]}|{r["Name"]}|{r["Level"]}"));
            // carol is not a server member and the null row has no user, so only alice's
            // membership should remain.
            Assert.Equal(new[] { "alice|Company|True|CEO" }, _tables["Members"].Select(r => $"{r["User"]}|{r["Path"]}|{r["Leader"]}|{r["Role"]}"));
        }

        [Fact]
        public async Task SaveOrganizationsUpdatesAChangedMembershipInPlaceAndWritesNothingWhenNothingChanged()
        {
            // Starting from empty tables, this run fills them.
            await Run(SaveOrganizations());
            var organizations = _tables["Orgs"].ToList();
            var member = _tables["Members"].Single();
            // Id stands for a column the command does not manage; Leader and Role are changed so
            // that the membership differs from the server.
            member["Id"] = 7;
            member["Leader"] = 0;
            member["Role"] = "Clerk";

            // The second run should restore the membership, and the third should find nothing to
            // change.
            await Run(SaveOrganizations());
            await Run(SaveOrganizations());

            Assert.Equal(organizations, _tables["Orgs"]);
            // Assert.Same shows that the membership row was updated in place, so its Id value
            // survives.
            Assert.Same(member, _tables["Members"].Single());
            Assert.Equal(new object[] { true, "CEO", 7 }, new[] { member["Leader"], member["Role"], member["Id"] });
        }
    }
}
