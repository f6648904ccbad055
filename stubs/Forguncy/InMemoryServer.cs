// Stands in for the Forguncy server: an execute context and a user service that keep the users, roles,
// organization tree and the signed-in user in memory. It has no formula language: EvaluateFormula gives
// back a literal value as it is.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ForguncyDataAccess;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.ServerApi;

namespace Forguncy.StandIn
{
    public class User
    {
        public string Password { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public Dictionary<string, string> ExtendedProperties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>The request: who is signed in on it, and whether to remember them.</summary>
    public class RequestContext
    {
        public string UserName { get; set; }
        public bool RememberMe { get; set; }
    }

    public class InMemoryServerContext : IServerCommandExecuteContext
    {
        public InMemoryServerContext(InMemoryUserService userService, IDataAccess dataAccess = null)
        {
            UserInfos = userService;
            DataAccess = dataAccess;
        }

        public IUserInfos UserInfos { get; }
        public IDataAccess DataAccess { get; }
        public object Context { get; } = new RequestContext();

        public object EvaluateFormula(object formula) => formula;
    }

    public class InMemoryUserService : IUserInfos
    {
        public AuthMode AuthenticationMode { get; set; }
        public Dictionary<string, User> Users { get; set; } = new Dictionary<string, User>();
        /// <summary>Each role's name with the names of its users.</summary>
        public Dictionary<string, List<string>> Roles { get; set; } = new Dictionary<string, List<string>>();
        public List<OrganizationInfo> Organizations { get; set; } = new List<OrganizationInfo>();

        public Task AddUserAsync(string userName, string password, string email, string fullName, Dictionary<string, string> extendedProperties)
        {
            if (Users.ContainsKey(userName))
            {
                throw new InvalidOperationException($"The user '{userName}' exists already.");
            }
            Users.Add(userName, new User { Password = password, Email = email, FullName = fullName, ExtendedProperties = extendedProperties });
            return Task.CompletedTask;
        }

        public Task UpdateUserAsync(string userName, string email, string fullName, Dictionary<string, string> extendedProperties)
        {
            var user = FindUser(userName);
            user.Email = email;
            if (AuthenticationMode != AuthMode.Windows)
            {
                user.FullName = fullName;
            }
            foreach (var property in extendedProperties)
            {
                user.ExtendedProperties[property.Key] = property.Value;
            }
            return Task.CompletedTask;
        }

        public Task DeleteUserAsync(string userName)
        {
            FindUser(userName);
            Users.Remove(userName);
            foreach (var roleUsers in Roles.Values)
            {
                roleUsers.Remove(userName);
            }
            RemoveMembers(Organizations, userName);
            return Task.CompletedTask;
        }

        public Task AddUsersToRoleAsync(string roleName, IEnumerable<string> userNames)
        {
            var roleUsers = FindRole(roleName);
            foreach (var userName in userNames)
            {
                FindUser(userName);
                if (!roleUsers.Contains(userName))
                {
                    roleUsers.Add(userName);
                }
            }
            return Task.CompletedTask;
        }

        public Task RemoveUsersFromRoleAsync(string roleName, IEnumerable<string> userNames)
        {
            var roleUsers = FindRole(roleName);
            foreach (var userName in userNames)
            {
                FindUser(userName);
                roleUsers.Remove(userName);
            }
            return Task.CompletedTask;
        }

        public Task AddUsersToOrganizationAsync(string organizationPath, IEnumerable<OrganizationMember> members)
        {
            var organization = FindOrganization(organizationPath);
            foreach (var member in members)
            {
                FindUser(member.UserName);
                organization.OrganizationMembers.RemoveAll(m => m.UserName == member.UserName);
                organization.OrganizationMembers.Add(member);
            }
            return Task.CompletedTask;
        }

        public Task RemoveUsersFromOrganizationAsync(string organizationPath, IEnumerable<string> userNames)
        {
            var organization = FindOrganization(organizationPath);
            foreach (var userName in userNames)
            {
                FindUser(userName);
                organization.OrganizationMembers.RemoveAll(m => m.UserName == userName);
            }
            return Task.CompletedTask;
        }

        public Task<bool> ValidateAsync(string userName, string password)
        {
            return Task.FromResult(Users.TryGetValue(userName, out var user) && user.Password == password);
        }

        public Task LoginAsync(object context, string userName, bool rememberMe)
        {
            var request = (RequestContext)context;
            request.UserName = userName;
            request.RememberMe = rememberMe;
            return Task.CompletedTask;
        }

        public Task LogoutAsync(object context)
        {
            var request = (RequestContext)context;
            request.UserName = null;
            request.RememberMe = false;
            return Task.CompletedTask;
        }

        public IEnumerable<string> GetRoles() => Roles.Keys;

        public List<OrganizationInfo> GetOrganizations() => Organizations;

        private User FindUser(string userName)
        {
            if (userName == null || !Users.TryGetValue(userName, out var user))
            {
                throw new InvalidOperationException($"The user '{userName}' does not exist.");
            }
            return user;
        }

        private List<string> FindRole(string roleName)
        {
            if (roleName == null || !Roles.TryGetValue(roleName, out var roleUsers))
            {
                throw new InvalidOperationException($"The role '{roleName}' does not exist.");
            }
            return roleUsers;
        }

        private OrganizationInfo FindOrganization(string path)
        {
            OrganizationInfo organization = null;
            var level = Organizations;
            foreach (var name in (path ?? "").Split('/'))
            {
                organization = level.FirstOrDefault(o => o.Name == name);
                if (organization == null)
                {
                    throw new InvalidOperationException($"The organization '{path}' does not exist.");
                }
                level = organization.SubOrganizations;
            }
            return organization;
        }

        private static void RemoveMembers(List<OrganizationInfo> organizations, string userName)
        {
            foreach (var organization in organizations)
            {
                organization.OrganizationMembers.RemoveAll(m => m.UserName == userName);
                RemoveMembers(organization.SubOrganizations, userName);
            }
        }
    }
}
