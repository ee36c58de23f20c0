/*
 * Names the menus a controller can report as its MenuType.
 */
namespace Reptile
{
    public enum Menu
    {
        NONE,
        OUTFIT_SWITCH_MENU,
        SWITCH_STYLE_MENU,
        TAXI_MENU
    }
}
