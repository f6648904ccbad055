/*
 * Creates a user account from formulas set on the command. ExecuteAsync evaluates the user name
 * and the extended property pairs. Outside Windows authentication it also evaluates the full name,
 * password and email. It then hands all of these to UserInfos.AddUserAsync in one call. Extended
 * properties are gathered first, so a repeated property name ends the command with an error result
 * before any account is created. ExtendedProperty is the row type for that list, pairing a fixed
 * name with a formula value.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using GrapeCity.Forguncy.ServerApi;

namespace UserManagementCommands.Commands
{
    [Icon("pack://application:,,,/UserManagementCommands;component/Resources/AddUser.png")]
    [ResourcesCategory(nameof(Resources.Command_Category_UserManagement))]
    [OrderWeight(300)]
    public class AddUserCommand : UserServiceCommandBaseAsync
    {
        [FormulaProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_UserName))]
        [Required]
        public object UserName { get; set; }

        [FormulaProperty]
        [WindowsIgnoreProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_FullName))]
        [Required]
        public object FullName { get; set; }

        [FormulaProperty]
        [WindowsIgnoreProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_Password))]
        [Required]
        public object Password { get; set; }

        [FormulaProperty]
        [WindowsIgnoreProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_Email))]
        [Required]
        public object Email { get; set; }

        /// <summary>
        /// Initialised to an empty list so ExecuteAsync can loop over it without a null check when
        /// no extended properties are configured.
        /// </summary>
        [ListProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_ExtendedProperties))]
        public List<ExtendedProperty> ExtendedProperties { get; set; } = new List<ExtendedProperty>();

        public override string ToString()
        {
            return Resources.UserManagementCommandsCommand_DisplayName_AddUser;
        }

        protected override async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext, UserManagerHelper helper)
        {
            string userName = dataContext.EvaluateFormula(UserName)?.ToString();
            string fullName = "";
            string password = "";
            string email = "";

            Dictionary<string, string> extendedProperties = new Dictionary<string, string>();
            foreach (ExtendedProperty extendedProperty in ExtendedProperties)
            {
                string propertyName = extendedProperty.Name;
                // Names are compared with the dictionary's default ordinal, case-sensitive
                // comparer, so "Dept" listed twice returns ErrCode 500 on the second entry, while
                // "Dept" and "dept" both pass.
                if (extendedProperties.ContainsKey(propertyName))
                {
                    return new ExecuteResult
                           {
                               ErrCode = 500,
                               Message = string.Format(Resources.Command_Parameters_Error_RepeatExtendedProperty, propertyName)
                           };
                }
                // A value formula that evaluates to null is stored as a null string rather than
                // skipped.
                extendedProperties.Add(propertyName, dataContext.EvaluateFormula(extendedProperty.Value)?.ToString());
            }

            // Under Windows authentication these three stay empty strings and their formulas are
            // never evaluated, even though they are marked Required.
            if (dataContext.UserInfos.AuthenticationMode != AuthMode.Windows)
            {
                fullName = dataContext.EvaluateFormula(FullName)?.ToString();
                password = dataContext.EvaluateFormula(Password)?.ToString();
                email = dataContext.EvaluateFormula(Email)?.ToString();
            }
            
            await dataContext.UserInfos.AddUserAsync(userName, password, email, fullName, extendedProperties);
            return new ExecuteResult();
        }
    }

    /// <summary>
    /// One extended property row: Name is used as-is as the dictionary key, while Value is a
    /// formula that ExecuteAsync evaluates on each run.
    /// </summary>
    public class ExtendedProperty
    {
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_ExtendedPropertyName))]
        [Required]
        public string Name { get; set; }

        [FormulaProperty]
        [ResourcesDisplayName(nameof(Resources.UserManagementCommandsCommand_ExtendedPropertyValue))]
        public object Value { get; set; }
    }
}
