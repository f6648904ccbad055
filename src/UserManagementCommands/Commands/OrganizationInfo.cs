/*
 * Plain data shapes for an organization tree: an organization carries its path, its parent's path,
 * its name, its level name, its child organizations and its members, and each member gives a user
 * name, leader flag and role.
 */
using System.Collections.Generic;

namespace UserManagementCommands.Commands
{
    public class OrganizationInfo
    {
        public string OrganizationPath { get; set; }
        public string ParentOrganizationPath { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationLevelName { get; set; }
        /// <summary>
        /// Unlike Members, this list has no initializer and stays null unless it is assigned.
        /// </summary>
        public List<OrganizationInfo> SubOrganizations { get; set; }
        public List<OrganizationMemberInfo> Members { get; set; } = new List<OrganizationMemberInfo>();
    }

    public class OrganizationMemberInfo
    {
        public string UserName { get; set; }
        public bool IsLeader { get; set; }
        public string OrganizationRole { get; set; }
    }
}
