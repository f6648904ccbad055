/*
 * Supplies a property-grid category attribute whose shown text is looked up by key in the resource
 * strings.
 */
using System.ComponentModel;
using System.Text;

namespace UserManagementCommands.Commands
{
    public class ResourcesCategoryAttribute : CategoryAttribute
    {
        public ResourcesCategoryAttribute(string category) : base(Resources.ResourceManager.GetString(category))
        {
        }
    }
}
