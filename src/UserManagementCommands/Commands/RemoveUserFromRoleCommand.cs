/*
 * Removes one user from one role, mirroring AddUserToRoleCommand: both formulas are evaluated and
 * the user is wrapped in a single-element array because RemoveUsersFromRoleAsync takes a
 * collection.
 */
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace UserManagementCommands.Commands
{
    [Icon("pack://application:,,,/UserManagementCommands;component/Resources/Remove user from role.png")]
    [ResourcesCategory(nameof(Resources.Command_Category_UserManagement))]
    [OrderWeight(700)]
    public class RemoveUserFromRoleCommand : UserServiceCommandBaseAsync
    {
        [FormulaProperty, Required]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_UserName))]
        public object UserName { get; set; }

        [FormulaProperty, Required]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_RoleName))]
        public object RoleName { get; set; }

        protected override async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext, UserManagerHelper helper)
        {
            // As in AddUserToRoleCommand, the as string cast turns any non-string formula result
            // into null before the call.
            string roleName = dataContext.EvaluateFormula(RoleName) as string;
            string userName = dataContext.EvaluateFormula(UserName) as string;

            await dataContext.UserInfos.RemoveUsersFromRoleAsync(roleName, new[] { userName });
            return new ExecuteResult();
        }

        public override string ToString()
        {
            return Resources.UserManagementCommandsCommand_DisplayName_RemoveUserFromRole;
        }
    }
}
