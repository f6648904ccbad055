/*
 * A command designer whose GetCommandEditor returns a SaveRolesToTableCommandEditor built from the
 * builder context.
 */
using GrapeCity.Forguncy.Commands;
using UserManagementCommands.Editors;

namespace UserManagementCommands.Commands
{
    class SaveRolesToTableCommandDesigner : CommandDesigner
    {
        public override ICommandEditor GetCommandEditor(IBuilderCommandContext context)
        {
            return new SaveRolesToTableCommandEditor(context);
        }
    }
}
