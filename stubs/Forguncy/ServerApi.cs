// Stands in for the Forguncy host's API: the server's user service and organization tree.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GrapeCity.Forguncy.ServerApi
{
    public enum AuthMode
    {
        Normal,
        Windows
    }

    public class OrganizationMember
    {
        public string UserName { get; set; }
        public bool IsLeader { get; set; }
        public string OrganizationRole { get; set; }
    }

    public class OrganizationInfo
    {
        public string Name { get; set; }
        public string OrganizationLevelName { get; set; }
        public List<OrganizationInfo> SubOrganizations { get; set; } = new List<OrganizationInfo>();
        public List<OrganizationMember> OrganizationMembers { get; set; } = new List<OrganizationMember>();
    }

    public interface IUserInfos
    {
        AuthMode AuthenticationMode { get; }
        Task AddUserAsync(string userName, string password, string email, string fullName, Dictionary<string, string> extendedProperties);
        Task UpdateUserAsync(string userName, string email, string fullName, Dictionary<string, string> extendedProperties);
        Task DeleteUserAsync(string userName);
        Task AddUsersToRoleAsync(string roleName, IEnumerable<string> userNames);
        Task RemoveUsersFromRoleAsync(string roleName, IEnumerable<string> userNames);
        Task AddUsersToOrganizationAsync(string organizationPath, IEnumerable<OrganizationMember> members);
        Task RemoveUsersFromOrganizationAsync(string organizationPath, IEnumerable<string> userNames);
        Task<bool> ValidateAsync(string userName, string password);
        Task LoginAsync(object context, string userName, bool rememberMe);
        Task LogoutAsync(object context);
        IEnumerable<string> GetRoles();
        List<OrganizationInfo> GetOrganizations();
    }
}
