/*
 * Designer hook that gives the builder a SaveOrganizationsToTableCommandEditor, built on the
 * current builder command context, for editing this command.
 */
using GrapeCity.Forguncy.Commands;
using UserManagementCommands.Editors;

namespace UserManagementCommands.Commands
{
    class SaveOrganizationsToTableCommandDesigner : CommandDesigner
    {
        public override ICommandEditor GetCommandEditor(IBuilderCommandContext context)
        {
            return new SaveOrganizationsToTableCommandEditor(context);
        }
    }
}
