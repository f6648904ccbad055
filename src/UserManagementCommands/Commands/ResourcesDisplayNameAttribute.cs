/*
 * Attributes that take a resource key, as the commands pass with nameof(Resources.…), and resolve
 * it through Resources.ResourceManager each time the name or description is read, so the text
 * follows the current UI culture; a key with no entry yields null.
 */
using System.ComponentModel;

namespace UserManagementCommands.Commands
{
    public class ResourcesDisplayNameAttribute : DisplayNameAttribute
    {
        public ResourcesDisplayNameAttribute(string displayName) : base(displayName)
        {
        }

        public override string DisplayName
        {
            get
            {
                return Resources.ResourceManager.GetString(base.DisplayName);
            }
        }
    }
    public class ResourcesDescriptionAttribute : DescriptionAttribute
    {
        public ResourcesDescriptionAttribute(string description) : base(description)
        {
        }

        public override string Description
        {
            get
            {
                return Resources.ResourceManager.GetString(base.Description);
            }
        }
    }
}
