/*
 * Tests the server-side user commands (login, logout, user, role and organization changes) against
 * an in-memory user service. The constructor builds one context over the service. Run casts each
 * command to ICommandExecutableInServerSideAsync and executes it with that context. Assertions
 * read the ExecuteResult error code and message, the signed-in state held by the request context,
 * and the service's users, roles and organization tree, which the commands change directly.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Forguncy.StandIn;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.ServerApi;
using UserManagementCommands.Commands;
using Xunit;
using OrganizationInfo = GrapeCity.Forguncy.ServerApi.OrganizationInfo;

namespace UserManagementCommands.Tests
{
    public class ServerCommandsTests
    {
        /// <summary>
        /// alice has password "pw", belongs to Managers and leads the root organization "Company",
        /// whose sub-organization "Sales" has no members; Staff has no members.
        /// </summary>
        readonly InMemoryUserService _server = new InMemoryUserService
        {
            Users = { ["alice"] = new User { Password = "pw", Email = "a@x", FullName = "Alice" } },
            Roles = { ["Managers"] = new List<string> { "alice" }, ["Staff"] = new List<string>() },
            Organizations =
            {
                new OrganizationInfo
                {
                    Name = "Company",
                    OrganizationMembers = { new OrganizationMember { UserName = "alice", IsLeader = true } },
                    SubOrganizations = { new OrganizationInfo { Name = "Sales" } }
                }
            }
        };

        readonly InMemoryServerContext _context;

        public ServerCommandsTests()
        {
            // The context is built here because a field initializer cannot read the instance field
            // _server.
            _context = new InMemoryServerContext(_server);
        }

        /// <summary>
        /// The request context records who is signed in and whether the login is remembered.
        /// </summary>
        RequestContext Request => (RequestContext)_context.Context;

        Task<ExecuteResult> Run(Command command) => ((ICommandExecutableInServerSideAsync)command).ExecuteAsync(_context);

        [Fact]
        public async Task LoginSignsTheUserInRemembered()
        {
            // RememberMe is given as the string "true" and is expected to turn into a remembered
            // sign-in.
            var result = await Run(new LoginCommand { UserName = "alice", Password = "pw", RememberMe = "true" });

            Assert.Equal(0, result.ErrCode);
            Assert.Equal("alice", Request.UserName);
            Assert.True(Request.RememberMe);
        }

        /// <summary>
        /// An empty user name or password is expected to give code 500, and a wrong password or an
        /// unknown user code 1. Each refusal should carry a message and leave nobody signed in.
        /// </summary>
        [Theory]
        [InlineData("", "pw", 500)]
        [InlineData("alice", "", 500)]
        [InlineData("alice", "wrong", 1)]
        [InlineData("nobody", "pw", 1)]
        public async Task LoginRefusesMissingOrWrongCredentials(string userName, string password, int errCode)
        {
            var result = await Run(new LoginCommand { UserName = userName, Password = password });

            Assert.Equal(errCode, result.ErrCode);
            Assert.False(string.IsNullOrEmpty(result.Message));
            Assert.Null(Request.UserName);
        }

        [Fact]
        public async Task LogoutSignsTheUserOut()
        {
            // Sign in first so that logging out has a user to clear.
            await Run(new LoginCommand { UserName = "alice", Password = "pw" });

            await Run(new LogoutCommand());

            Assert.Null(Request.UserName);
        }

        /// <summary>
        /// The parameters are the values expected on the stored user, not the inputs; the command
        /// always gets the same inputs.
        /// </summary>
        [Theory]
        [InlineData(AuthMode.Normal, "Bob", "secret", "b@x")]
        [InlineData(AuthMode.Windows, "", "", "")] // only the user name and the extended properties are read
        public async Task AddUserCreatesTheUserWithExtendedProperties(AuthMode mode, string fullName, string password, string email)
        {
            // The authentication mode is set on the service before the command runs, and it
            // decides which fields are stored.
            _server.AuthenticationMode = mode;

            await Run(new AddUserCommand
            {
                UserName = "bob", FullName = "Bob", Password = "secret", Email = "b@x",
                ExtendedProperties = { new ExtendedProperty { Name = "Phone", Value = "123" } }
            });

            var bob = _server.Users["bob"];
            Assert.Equal(new[] { fullName, password, email, "123" }, new[] { bob.FullName, bob.Password, bob.Email, bob.ExtendedProperties["Phone"] });
        }

        [Fact]
        public async Task AddUserRefusesARepeatedExtendedProperty()
        {
            // Two extended properties share the name "Phone"; the command should fail with code
            // 500, name the property and create no user.
            var result = await Run(new AddUserCommand
            {
                UserName = "bob",
                ExtendedProperties = { new ExtendedProperty { Name = "Phone" }, new ExtendedProperty { Name = "Phone" } }
            });

            Assert.Equal(500, result.ErrCode);
            Assert.Contains("Phone", result.Message);
            Assert.False(_server.Users.ContainsKey("bob"));
        }

        [Fact]
        public async Task UpdateUserChangesEmailFullNameAndExtendedProperties()
        {
            // Phone is not set on alice beforehand, so the update is expected to add it.
            await Run(new UpdateUserCommand
            {
                UserName = "alice", FullName = "Alice Smith", Email = "alice@x",
                ExtendedProperties = { new ExtendedProperty { Name = "Phone", Value = "456" } }
            });

            var alice = _server.Users["alice"];
            Assert.Equal(new[] { "Alice Smith", "alice@x", "456" }, new[] { alice.FullName, alice.Email, alice.ExtendedProperties["Phone"] });
        }

        [Fact]
        public async Task DeleteUserRemovesTheUserFromRolesAndOrganizations()
        {
            // Deleting alice should also remove her from every role list and every organization
            // membership.
            await Run(new DeleteUserCommand { UserName = "alice" });

            Assert.Empty(_server.Users);
            Assert.Empty(_server.Roles["Managers"]);
            Assert.Empty(_server.Organizations[0].OrganizationMembers);
        }

        [Fact]
        public async Task AddAndRemoveUserFromRole()
        {
            // Adding to Staff and removing from Managers are independent, so each role list is
            // checked separately.
            await Run(new AddUserToRoleCommand { UserName = "alice", RoleName = "Staff" });
            await Run(new RemoveUserFromRoleCommand { UserName = "alice", RoleName = "Managers" });

            Assert.Equal(new[] { "alice" }, _server.Roles["Staff"]);
            Assert.Empty(_server.Roles["Managers"]);
        }

        [Fact]
        public async Task AddUserToOrganizationByPathWithLeaderAndRole()
        {
            // The path "Company/Sales" names the root organization and then its sub-organization.
            // IsLeader is the string "true" and should become a true flag.
            await Run(new AddUserToOrganizationCommand { UserName = "alice", OrganizationPath = "Company/Sales", IsLeader = "true", OrganizationRole = "Manager" });

            var member = Assert.Single(_server.Organizations[0].SubOrganizations[0].OrganizationMembers);
            Assert.Equal(("alice", true, "Manager"), (member.UserName, member.IsLeader, member.OrganizationRole));
        }

        [Fact]
        public async Task AddUserToOrganizationTakesALeaderValueThatDoesNotConvertAsFalse()
        {
            // A leader value that does not convert is stored as not-leader instead of failing the
            // command.
            var result = await Run(new AddUserToOrganizationCommand { UserName = "alice", OrganizationPath = "Company/Sales", IsLeader = "maybe" });

            Assert.Equal(0, result.ErrCode);
            Assert.False(Assert.Single(_server.Organizations[0].SubOrganizations[0].OrganizationMembers).IsLeader);
        }

        [Fact]
        public async Task RemoveUserFromOrganization()
        {
            // Removing alice from the root organization should empty its member list.
            await Run(new RemoveUserFromOrganizationCommand { UserName = "alice", OrganizationPath = "Company" });

            Assert.Empty(_server.Organizations[0].OrganizationMembers);
        }
    }
}
