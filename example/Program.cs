/*
 * Builds the sample themes and styles, a wallpaper library over a folder and a sound manager, then
 * opens the dialog named by the first argument and prints what it reports. The settings dialog
 * runs as the application's main form, and Describe prints each SettingsChanged event as it
 * arrives. The style and wallpaper dialogs run modally, and their result and selection are printed
 * after they close. CreateThemes and CreateStyles are public so the tests build the same arrays.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FocusLock.Example
{
    /// <summary>
    /// Opens one of the dialogs the way a calling program would and prints what it reports.
    /// Usage: FocusLock.Example.exe [settings|style|wallpaper] [library folder]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms dialogs need a single-threaded apartment on the thread that shows them.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // With no arguments the settings dialog opens. For example, "FocusLock.Example.exe
            // wallpaper" opens the wallpaper selector over the default library.
            string dialog = args.Length > 0 ? args[0] : "settings";
            // The default library lies under the user's application data folder; the
            // WallpaperManager constructor creates the folder if it is missing.
            string library = args.Length > 1 ? args[1] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FocusLock", "Wallpapers");

            Theme[] themes = CreateThemes();
            Style[] styles = CreateStyles();
            // Constructing the manager creates the folder and lists the pictures already in it, so
            // the dialogs see the library as it stands on disk.
            WallpaperManager wallpaperManager = new WallpaperManager(library);
            SoundManager soundManager = new SoundManager();

            // Visual styles apply only to controls created afterwards, so this call comes before
            // any form is built in the switch.
            Application.EnableVisualStyles();
            switch (dialog)
            {
                case "settings":
                    // The first theme and the first style are passed in as the current selections.
                    SettingsForm settingsForm = new SettingsForm(themes, styles, wallpaperManager, soundManager, themes[0], styles[0]);
                    settingsForm.SettingsChanged += (s, e) => Console.WriteLine(Describe(e));
                    // Application.Run blocks until the form closes; events are printed while it is
                    // open.
                    Application.Run(settingsForm);
                    break;
                case "style":
                    using (StyleSelectorForm styleForm = new StyleSelectorForm(styles, themes[0]))
                    {
                        // ShowDialog returns once the dialog closes, so SelectedStyle is read
                        // after the user's choice and before the using block disposes the form.
                        DialogResult result = styleForm.ShowDialog();
                        Console.WriteLine("{0} Style: {1}", result, styleForm.SelectedStyle.Name);
                    }
                    break;
                case "wallpaper":
                    using (WallpaperSelectorForm wallpaperForm = new WallpaperSelectorForm(wallpaperManager))
                    {
                        DialogResult result = wallpaperForm.ShowDialog();
                        // A null SelectedWallpaper is printed as "(none)".
                        Console.WriteLine("{0} Wallpaper: {1}", result, wallpaperForm.SelectedWallpaper == null ? "(none)" : wallpaperForm.SelectedWallpaper.Path);
                    }
                    break;
                default:
                    Console.Error.WriteLine("Usage: FocusLock.Example.exe [settings|style|wallpaper] [library folder]");
                    // Exit code 2 marks an unknown dialog name.
                    Environment.Exit(2);
                    break;
            }
        }

        /// <summary>
        /// Every call builds new Theme objects, so the tests compare against the array the form
        /// itself received.
        /// </summary>
        public static Theme[] CreateThemes()
        {
            return new Theme[]
            {
                new Theme { Name = "深夜蓝", BgColor = Color.FromArgb(20, 25, 45), TextColor = Color.White, CircleBgColor = Color.FromArgb(50, 55, 80), ProgressColor = Color.FromArgb(100, 150, 255) },
                new Theme { Name = "纯净白", BgColor = Color.FromArgb(245, 245, 248), TextColor = Color.FromArgb(40, 40, 60), CircleBgColor = Color.FromArgb(220, 220, 230), ProgressColor = Color.FromArgb(60, 120, 220) },
                new Theme { Name = "森林绿", BgColor = Color.FromArgb(25, 60, 40), TextColor = Color.FromArgb(220, 255, 220), CircleBgColor = Color.FromArgb(40, 90, 60), ProgressColor = Color.FromArgb(120, 220, 120) },
                new Theme { Name = "日落橙", BgColor = Color.FromArgb(80, 35, 20), TextColor = Color.FromArgb(255, 220, 180), CircleBgColor = Color.FromArgb(120, 60, 40), ProgressColor = Color.FromArgb(255, 150, 60) },
            };
        }

        /// <summary>
        /// Builds five styles, one for each StyleType used here.
        /// </summary>
        public static Style[] CreateStyles()
        {
            return new Style[]
            {
                new Style { Name = "经典", Type = StyleType.Classic },
                new Style { Name = "翻页卡片", Type = StyleType.FlipCard },
                new Style { Name = "圆环", Type = StyleType.CircleRing },
                new Style { Name = "数字卡片", Type = StyleType.DigitalCard },
                new Style { Name = "极简圆环", Type = StyleType.MinimalRing },
            };
        }

        /// <summary>
        /// Reads only the member that matches ChangedType. For example, a font change to "Segoe UI"
        /// at size 100 prints "Font: Segoe UI 100". Any other change type prints just its enum
        /// name.
        /// </summary>
        private static string Describe(SettingsChangedEventArgs change)
        {
            switch (change.ChangedType)
            {
                case SettingsType.Theme:
                    return "Theme: " + change.Theme.Name;
                case SettingsType.Style:
                    return "Style: " + change.Style.Name;
                case SettingsType.Wallpaper:
                    return "Wallpaper: " + (change.Wallpaper == null ? "(none)" : change.Wallpaper.Path);
                case SettingsType.Font:
                    return "Font: " + change.FontName + " " + change.FontSize;
                default:
                    return change.ChangedType.ToString();
            }
        }
    }
}
