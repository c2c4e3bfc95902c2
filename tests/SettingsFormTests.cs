/*
 * Drives the settings dialog through the Ui helpers, clicking controls found by their text. Each
 * test checks the SettingsChanged events the dialog raised and the state it holds afterwards.
 * xUnit creates a new instance of the class for each test, so every test gets fresh fixtures and
 * an empty _changes list. The sound test reads the shared SoundManager instead of events.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FocusLock.Example;
using Xunit;

namespace FocusLock.Tests
{
    public class SettingsFormTests
    {
        /// <summary>
        /// The themes and styles come from the example program, so Assert.Same can match them
        /// against the objects the form reports.
        /// </summary>
        private readonly Theme[] _themes = Program.CreateThemes();
        private readonly Style[] _styles = Program.CreateStyles();
        private readonly SoundManager _soundManager = new SoundManager();
        /// <summary>
        /// Collects every raised event in order; Assert.Single depends on the list starting empty.
        /// </summary>
        private readonly List<SettingsChangedEventArgs> _changes = new List<SettingsChangedEventArgs>();

        /// <summary>
        /// The handler is attached before the form is returned, so no event caused by a test action
        /// is missed.
        /// </summary>
        private SettingsForm Open(string library)
        {
            SettingsForm form = new SettingsForm(_themes, _styles, new WallpaperManager(library), _soundManager, _themes[0], _styles[0]);
            form.SettingsChanged += (s, e) => _changes.Add(e);
            return form;
        }

        [Fact]
        public void OpensOnThemePageAndNavButtonsSwitchPagesAndHighlight()
        {
            // An empty library leaves the wallpaper page with nothing to load.
            using (SettingsForm form = Open(Ui.NewFolder()))
            {
                Button themeButton = Ui.Find<Button>(form, "主题");
                Button fontButton = Ui.Find<Button>(form, "字体");
                Assert.Contains(Ui.All(form), c => c.Text == "选择主题");
                // The button of the page being shown has white text; the test checks that this
                // highlight moves to the clicked button.
                Assert.Equal(Color.White.ToArgb(), themeButton.ForeColor.ToArgb());

                Ui.Click(fontButton);

                Assert.Contains(Ui.All(form), c => c.Text == "字体设置");
                // Switching pages replaces the content, so the theme page's heading is gone.
                Assert.DoesNotContain(Ui.All(form), c => c.Text == "选择主题");
                Assert.Equal(Color.White.ToArgb(), fontButton.ForeColor.ToArgb());
                Assert.NotEqual(Color.White.ToArgb(), themeButton.ForeColor.ToArgb());
            }
        }

        [Fact]
        public void ClickingThemeCardRaisesThemeChangeAndSelectsIt()
        {
            using (SettingsForm form = Open(Ui.NewFolder()))
            {
                // A theme card is recognised by its background colour, which equals that theme's
                // BgColor; the third theme is picked.
                PictureBox card = Ui.All(form).OfType<PictureBox>().First(p => p.BackColor == _themes[2].BgColor);

                Ui.Click(card);

                // Assert.Single returns the event and also proves that the click raised exactly
                // one.
                SettingsChangedEventArgs change = Assert.Single(_changes);
                Assert.Equal(SettingsType.Theme, change.ChangedType);
                Assert.Same(_themes[2], change.Theme);
                Assert.Same(_themes[2], form.SelectedTheme);
            }
        }

        [Fact]
        public void ClickingStyleNameRaisesStyleChange()
        {
            using (SettingsForm form = Open(Ui.NewFolder()))
            {
                // The style labels are looked up only after switching to that page.
                Ui.Click(Ui.Find<Button>(form, "样式"));

                // Clicking a style's name label is enough to select the style.
                Ui.Click(Ui.Find<Label>(form, _styles[3].Name));

                SettingsChangedEventArgs change = Assert.Single(_changes);
                Assert.Equal(SettingsType.Style, change.ChangedType);
                Assert.Same(_styles[3], change.Style);
                Assert.Same(_styles[3], form.SelectedStyle);
            }
        }

        [Fact]
        public void WallpaperPageLoadsThumbnailsAndReportsTheChoice()
        {
            string library = Ui.NewFolder();
            // Writes picture0.png and picture1.png. The library lists files in ordinal path order,
            // so the second thumbnail is expected to be picture1.png.
            Ui.MakePictures(library, 2);
            using (SettingsForm form = Open(library))
            {
                // Show creates the window handle. Invoke needs that handle for the thumbnail
                // loading to be handed back to the UI thread.
                form.Show();
                Ui.Click(Ui.Find<Button>(form, "壁纸"));
                // Only the picture boxes placed directly in a FlowLayoutPanel are thumbnails; this
                // excludes any other picture boxes on the form.
                List<PictureBox> thumbnails = Ui.All(form).OfType<PictureBox>().Where(p => p.Parent is FlowLayoutPanel).ToList();
                Assert.Equal(2, thumbnails.Count);
                // The thumbnails fill in later, so the test pumps messages until every one has an
                // image, for up to 30 seconds.
                Ui.WaitFor(() => thumbnails.All(p => p.Image != null));

                Ui.Click(thumbnails[1]);

                SettingsChangedEventArgs change = Assert.Single(_changes);
                Assert.Equal(SettingsType.Wallpaper, change.ChangedType);
                Assert.EndsWith("picture1.png", change.Wallpaper.Path);

                // Choosing no wallpaper raises a second wallpaper change whose Wallpaper is null.
                Ui.Click(Ui.Find<Button>(form, "不使用壁纸"));

                Assert.True(form.UseNoWallpaper);
                Assert.Null(form.SelectedWallpaper);
                Assert.Equal(2, _changes.Count);
                Assert.Equal(SettingsType.Wallpaper, _changes[1].ChangedType);
                Assert.Null(_changes[1].Wallpaper);
            }
        }

        [Fact]
        public void SoundPageSetsTheSoundManager()
        {
            using (SettingsForm form = Open(Ui.NewFolder()))
            {
                Ui.Click(Ui.Find<Button>(form, "声音"));
                // The first slider sets the volume and the second sets the tick interval, by their
                // order in the control tree.
                List<TrackBar> sliders = Ui.All(form).OfType<TrackBar>().ToList();

                Ui.Click(Ui.Find<Button>(form, "叮声"));
                Ui.Click(Ui.Find<Button>(form, "钢琴音"));
                // Setting Value directly raises ValueChanged, just as dragging the slider would.
                sliders[0].Value = 35;
                sliders[1].Value = 2500;
                // The mute toggle shows "sound on" while sound is on; clicking it mutes.
                Ui.Click(Ui.Find<Button>(form, "🔊 声音开启"));

                Assert.Equal(TimerSoundType.Ding, _soundManager.TimerSound);
                Assert.Equal(EndSoundType.Piano, _soundManager.EndSound);
                Assert.Equal(35, _soundManager.Volume);
                Assert.Equal(2500, _soundManager.TickInterval);
                Assert.True(_soundManager.IsMuted);
                // The 2500 ms interval is shown as 2.5 seconds.
                Assert.Contains(Ui.All(form), c => c.Text == "2.5 秒/次");
            }
        }

        [Fact]
        public void FontSliderAndResetRaiseFontChanges()
        {
            using (SettingsForm form = Open(Ui.NewFolder()))
            {
                Ui.Click(Ui.Find<Button>(form, "字体"));

                // The font page has a single slider, and its value is reported as FontSize.
                Ui.All(form).OfType<TrackBar>().Single().Value = 150;
                Assert.Equal(150, _changes.Last().FontSize);
                Assert.Equal(SettingsType.Font, _changes.Last().ChangedType);

                // Reset raises a font change back to Segoe UI at size 100.
                Ui.Click(Ui.Find<Button>(form, "恢复默认"));

                Assert.Equal("Segoe UI", _changes.Last().FontName);
                Assert.Equal(100, _changes.Last().FontSize);
            }
        }
    }
}
