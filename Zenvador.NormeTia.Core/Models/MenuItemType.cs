/*
 * Defines two menu item kinds, Browse and About.
 */
namespace Zenvador.NormeTia.Core.Models
{
    public enum MenuItemType
    {
        Browse,
        About
    }
}
