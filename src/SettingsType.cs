/*
 * Five settings kinds, valued 0 to 4 by declaration order.
 */
namespace FocusLock
{
    public enum SettingsType
    {
        Theme,
        Style,
        Wallpaper,
        Sound,
        Font
    }
}
