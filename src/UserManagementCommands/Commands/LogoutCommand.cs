/*
 * Signs the current caller out by passing the request context held in the execute context to
 * UserInfos.LogoutAsync; it has no properties and returns an empty ExecuteResult once that call
 * completes.
 */
using Forguncy.Commands;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using System.Threading.Tasks;

namespace UserManagementCommands.Commands
{
    [Icon("pack://application:,,,/UserManagementCommands;component/Resources/Logout.png")]
    [ResourcesCategory(nameof(Resources.Command_Category_UserManagement))]
    [OrderWeight(200)]
    public class LogoutCommand : UserServiceCommandBaseAsync
    {
        public override string ToString()
        {
            return Resources.UserManagementCommandsCommand_DisplayName_Logout;
        }

        protected override async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext, UserManagerHelper helper)
        {
           await dataContext.UserInfos.LogoutAsync(dataContext.Context);
            return new ExecuteResult();
        }
    }
}
