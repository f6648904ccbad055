/*
 * Updates an existing user's email, full name and extended properties. ExecuteAsync evaluates each
 * formula and builds a name-to-value dictionary from ExtendedProperties. It then passes everything
 * to UserInfos.UpdateUserAsync. Only FullName depends on the authentication mode; Email is
 * evaluated in every mode.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using System.ComponentModel.DataAnnotations;
using GrapeCity.Forguncy.ServerApi;

namespace UserManagementCommands.Commands
{
    [Icon("pack://application:,,,/UserManagementCommands;component/Resources/UpdateUser.png")]
    [ResourcesCategory(nameof(Resources.Command_Category_UserManagement))]
    [OrderWeight(400)]
    public class UpdateUserCommand : UserServiceCommandBaseAsync
    {
        [FormulaProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_UserName))]
        [Required]
        public object UserName { get; set; }

        [FormulaProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_FullName))]
        [WindowsIgnoreProperty]
        public object FullName { get; set; }

        /// <summary>
        /// Unlike in AddUserCommand, Email here is neither Required nor ignored under Windows
        /// authentication.
        /// </summary>
        [FormulaProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_Email))]
        public object Email { get; set; }

        [ListProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_ExtendedProperties))]
        public List<ExtendedProperty> ExtendedProperties { get; set; } = new List<ExtendedProperty>();

        public override string ToString()
        {
            return Resources.UserManagementCommandsCommand_DisplayName_UpdateUser;
        }

        protected override async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext, UserManagerHelper helper)
        {
            string userName = dataContext.EvaluateFormula(UserName)?.ToString();
            string fullName = "";
            string email = dataContext.EvaluateFormula(Email)?.ToString();

            Dictionary<string, string> extendedProperties = new Dictionary<string, string>();
            // No duplicate check is made here, so a Name listed twice makes Dictionary.Add throw
            // ArgumentException, and the command ends with that exception rather than with an
            // ErrCode result.
            foreach (ExtendedProperty extendedProperty in ExtendedProperties)
            {
                extendedProperties.Add(extendedProperty.Name, dataContext.EvaluateFormula(extendedProperty.Value)?.ToString());
            }
            // Under Windows authentication fullName stays an empty string and the FullName formula
            // is not evaluated.
            if (dataContext.UserInfos.AuthenticationMode != AuthMode.Windows)
            {
                fullName = dataContext.EvaluateFormula(FullName)?.ToString();
            }
            
            await dataContext.UserInfos.UpdateUserAsync(userName, email, fullName, extendedProperties);
            return new ExecuteResult();
        }
    }
}
