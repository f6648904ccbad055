/*
 * Signs a user in on the server. ExecuteAsync evaluates the user name, password and remember-me
 * formulas and rejects empty input. It checks the credentials with UserInfos.ValidateAsync and
 * only then calls LoginAsync on the current request context. Each failure comes back as an
 * ExecuteResult carrying an error code and a localised message rather than as an exception.
 */
using Forguncy.Commands;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace UserManagementCommands.Commands
{
    [Icon("pack://application:,,,/UserManagementCommands;component/Resources/Login.png")]
    [ResourcesCategory(nameof(Resources.Command_Category_UserManagement))]
    [OrderWeight(100)]
    public class LoginCommand : UserServiceCommandBaseAsync
    {
        [FormulaProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_UserName))]
        [Required]
        public object UserName { get; set; }

        [FormulaProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_Password))]
        [Required]
        public object Password { get; set; }

        /// <summary>
        /// Not Required, so it may be left unset; its evaluated value is turned into a flag by
        /// UserManagerHelper.ToBool only when login goes ahead.
        /// </summary>
        [FormulaProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_RememberMe))]
        [ResourcesDescription(nameof(Resources.UserManagementCommandsCommand_RememberMe_Tooltip))]
        public object RememberMe { get; set; }

        public override string ToString()
        {
            return Resources.UserManagementCommandsCommand_DisplayName_Login;
        }

        protected override async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext, UserManagerHelper helper)
        {
            string userName = dataContext.EvaluateFormula(UserName)?.ToString();
            object rememberMe = dataContext.EvaluateFormula(RememberMe);
            string password = dataContext.EvaluateFormula(Password)?.ToString();
            // Both null and empty strings are caught here, so an empty user name or password never
            // reaches ValidateAsync.
            if (string.IsNullOrEmpty(userName))
            {
                return new ExecuteResult { ErrCode = 500, Message = Resources.Login_ErrorMessage_UserNameCannotBeNull};
            }
            if (string.IsNullOrEmpty(password))
            {
                return new ExecuteResult { ErrCode = 500, Message = Resources.Login_ErrorMessage_PasswordCannotBeNull };
            }

            // Failed validation returns ErrCode 1, distinct from the 500 returned for missing
            // input, and LoginAsync is skipped so no sign-in happens.
            if (!await dataContext.UserInfos.ValidateAsync(userName, password))
            {
                return new ExecuteResult { ErrCode = 1, Message = Resources.Login_ErrorMessage };
            }
            
            await dataContext.UserInfos.LoginAsync(dataContext.Context, userName, UserManagerHelper.ToBool(rememberMe));
            return new ExecuteResult();
        }
    }
}
