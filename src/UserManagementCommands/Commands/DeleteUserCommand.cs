/*
 * Deletes a single user account on the server by evaluating the UserName formula and passing the
 * result to UserInfos.DeleteUserAsync.
 */
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace UserManagementCommands.Commands
{
    [Icon("pack://application:,,,/UserManagementCommands;component/Resources/DeleteUser.png")]
    [ResourcesCategory(nameof(Resources.Command_Category_UserManagement))]
    [OrderWeight(500)]
    public class DeleteUserCommand : UserServiceCommandBaseAsync
    {
        [FormulaProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_UserName))]
        [Required]
        public object UserName { get; set; }

        public override string ToString()
        {
            return Resources.UserManagementCommandsCommand_DisplayName_DeleteUser;
        }

        protected override async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext, UserManagerHelper helper)
        {
            // The evaluated value is converted with ToString, so a numeric result such as 42
            // becomes "42", while a null result stays null and is passed on unchanged.
            string userName = dataContext.EvaluateFormula(UserName)?.ToString();

            await dataContext.UserInfos.DeleteUserAsync(userName);
            return new ExecuteResult();
        }
    }
}
