using System;

namespace FocusLock
{
    /// <summary>
    /// Reports one choice made in the settings dialog. Only the member that matches ChangedType
    /// is set; a wallpaper change with no Wallpaper means no wallpaper.
    /// </summary>
    public class SettingsChangedEventArgs : EventArgs
    {
        public SettingsType ChangedType { get; set; }
        public Theme Theme { get; set; }
        public Style Style { get; set; }
        public WallpaperImage Wallpaper { get; set; }
        public string FontName { get; set; }
        public int FontSize { get; set; }
    }
}
