/*
 * Editor control for the save-roles-to-table command; it passes all state to its view model and
 * checks the two required selections before accepting.
 */
using GrapeCity.Forguncy.Commands;
using System.Windows;
using System.Windows.Controls;

namespace UserManagementCommands.Editors
{
    public partial class SaveRolesToTableCommandEditor : UserControl, ICommandEditor
    {
        public SaveRolesToTableCommandEditor(IBuilderCommandContext context)
        {
            InitializeComponent();
            // The view model is the data context, so the XAML bindings and the ViewModel property
            // below read the same instance.
            DataContext = new SaveRolesToTableCommandEditorViewModel(context);
        }

        SaveRolesToTableCommandEditorViewModel ViewModel => DataContext as SaveRolesToTableCommandEditorViewModel;

        public Command Command
        {
            get => ViewModel.Command;
            set => ViewModel.Command = value;
        }

        /// <summary>
        /// Checks the table before the column and stops at the first empty one, showing an error
        /// box and returning false.
        /// </summary>
        public bool Validate()
        {
            if (string.IsNullOrEmpty(ViewModel.TableName))
            {
                MessageBox.Show(UserManagementCommands.Resources.Command_Validator_MustSelectTable, UserManagementCommands.Resources.Forguncy, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            if (string.IsNullOrEmpty(ViewModel.RoleNameColumn))
            {
                MessageBox.Show(UserManagementCommands.Resources.Command_Validator_MustSelectColumn, UserManagementCommands.Resources.Forguncy, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }
    }
}
