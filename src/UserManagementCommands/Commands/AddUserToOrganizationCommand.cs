/*
 * A server command that evaluates four formula properties and adds one user to one organization
 * path through the server's user-info API. The call passes the user name, a leader flag and an
 * optional organization role.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using CommonUtilities;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using GrapeCity.Forguncy.ServerApi;

namespace UserManagementCommands.Commands
{
    [Icon("pack://application:,,,/UserManagementCommands;component/Resources/Add user to organization.png")]
    [ResourcesCategory(nameof(Resources.Command_Category_UserManagement))]
    [OrderWeight(900)]
    public class AddUserToOrganizationCommand : UserServiceCommandBaseAsync
    {
        [FormulaProperty]
        [Required]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_UserName))]
        public object UserName { get; set; }

        [FormulaProperty]
        [Required]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_OrganizationPath))]
        public object OrganizationPath { get; set; }

        [FormulaProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_IsLeader))]
        public object IsLeader { get; set; }


        [FormulaProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_OrganizationRole))]
        public object OrganizationRole { get; set; }

        protected override async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext, UserManagerHelper helper)
        {
            // The as-string cast gives null when the formula result is not a string, for example a
            // number, and that null is passed on unchanged.
            var path = dataContext.EvaluateFormula(OrganizationPath) as string;
            var userName = dataContext.EvaluateFormula(UserName) as string;
            var isLeader = false;
            // isLeader starts as false. Any exception from evaluating or converting the IsLeader
            // formula is swallowed, so an empty or unconvertible value adds the user as a
            // non-leader.
            try
            {
                isLeader = SuperConverter.Convert<bool>(dataContext.EvaluateFormula(IsLeader));
            }
            catch
            {
                // ignored
            }

            var organizationRole = dataContext.EvaluateFormula(OrganizationRole) as string;

            var organizationMember = new OrganizationMember()
            {
                IsLeader = isLeader,
                OrganizationRole = organizationRole,
                UserName = userName
            };

            // The API takes a batch, so the single member goes in a one-element array. Exceptions
            // from the call propagate, and on success an empty ExecuteResult is returned.
            await dataContext.UserInfos.AddUsersToOrganizationAsync(path, new[]{ organizationMember});
            return new ExecuteResult();
        }

        public override string ToString()
        {
            return Resources.UserManagementCommandsCommand_DisplayName_AddUserToOrganization;
        }
    }
}
