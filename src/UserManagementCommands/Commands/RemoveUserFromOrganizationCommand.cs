/*
 * A server command that evaluates a user name and an organization path as formulas, then removes
 * that user from that organization through the server's user-info API.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using GrapeCity.Forguncy.ServerApi;

namespace UserManagementCommands.Commands
{
    [Icon("pack://application:,,,/UserManagementCommands;component/Resources/Remove user from the organization.png")]
    [ResourcesCategory(nameof(Resources.Command_Category_UserManagement))]
    [OrderWeight(1000)]
    public class RemoveUserFromOrganizationCommand : UserServiceCommandBaseAsync
    {
        [FormulaProperty]
        [Required]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_UserName))]
        public object UserName { get; set; }

        [FormulaProperty]
        [Required]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_OrganizationPath))]
        public object OrganizationPath { get; set; }

        protected override async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext, UserManagerHelper helper)
        {
            // Both values use an as-string cast, so a non-string formula result becomes null
            // before the call.
            var path = dataContext.EvaluateFormula(OrganizationPath) as string;
            var userName = dataContext.EvaluateFormula(UserName) as string;
           
            // The API takes a batch of user names, so the single name is wrapped in a one-element
            // array. Any exception from the call propagates.
            await dataContext.UserInfos.RemoveUsersFromOrganizationAsync(path, new string[] { userName });
            return new ExecuteResult();
        }

        public override string ToString()
        {
            return Resources.UserManagementCommandsCommand_DisplayName_RemoveUserFromOrganization;
        }
    }
}
