/*
 * Design-time editor for a command that saves organizations and their members to two tables. The
 * constructor builds a view model from the builder context and makes it the DataContext. The
 * Command property reads and writes the command through that model. Validate checks, before the
 * edit is accepted, that both tables and all eight column bindings are chosen.
 */
using GrapeCity.Forguncy.Commands;
using System.Windows;
using System.Windows.Controls;

namespace UserManagementCommands.Editors
{
    public partial class SaveOrganizationsToTableCommandEditor : UserControl, ICommandEditor
    {
        public SaveOrganizationsToTableCommandEditor(IBuilderCommandContext context)
        {
            InitializeComponent();
            DataContext = new SaveOrganizationsToTableCommandEditorViewModel(context);
        }

        /// <summary>
        /// This cast finds the model built in the constructor; if DataContext is later set to
        /// another type, it yields null.
        /// </summary>
        SaveOrganizationsToTableCommandEditorViewModel ViewModel => DataContext as SaveOrganizationsToTableCommandEditorViewModel;

        public Command Command
        {
            get => ViewModel.Command;
            set => ViewModel.Command = value;
        }

        /// <summary>
        /// Tables are checked before columns, and only one message shows: a missing table returns
        /// false before any column is looked at.
        /// </summary>
        public bool Validate()
        {
            if (string.IsNullOrEmpty(ViewModel.OrganizationTableName) || string.IsNullOrEmpty(ViewModel.OrganizationMemberTableName))
            {
                MessageBox.Show(UserManagementCommands.Resources.Command_Validator_MustSelectTable, UserManagementCommands.Resources.Forguncy, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            // A single empty name among the eight column bindings, four for organizations and four
            // for members, is enough to reject the edit.
            if (string.IsNullOrEmpty(ViewModel.OrganizationNameColumn) || string.IsNullOrEmpty(ViewModel.OrganizationPathColumn) ||
                string.IsNullOrEmpty(ViewModel.ParentOrganizationPathColumn) || string.IsNullOrEmpty(ViewModel.OrganizationLevelNameColumn) ||
                string.IsNullOrEmpty(ViewModel.MemberUserNameColumn) || string.IsNullOrEmpty(ViewModel.MemberOrganizationPathColumn) ||
                string.IsNullOrEmpty(ViewModel.MemberIsLeaderColumn) || string.IsNullOrEmpty(ViewModel.MemberOrganizationRoleColumn))
            {
                MessageBox.Show(UserManagementCommands.Resources.Command_Validator_MustSelectColumn, UserManagementCommands.Resources.Forguncy, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }
    }
}
