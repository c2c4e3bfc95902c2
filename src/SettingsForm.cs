/*
 * Builds a fixed-size settings dialog with five pages: theme, style, wallpaper, sound and font. A
 * column of navigation buttons on the left swaps one page at a time into the right-hand host
 * panel, and each page is built on first use and then kept. Theme, style, wallpaper and font
 * choices are reported at once through SettingsChanged, on the UI thread. Sound choices are
 * written straight into SoundManager properties instead. Selection is held as indices that each
 * card's Paint handler reads, so a change only needs the affected cards invalidated. Wallpaper
 * thumbnails are decoded on a thread-pool thread and handed back to their picture boxes with
 * Invoke.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;

namespace FocusLock
{
    /// <summary>
    /// 设置窗口 - 左侧导航式布局，支持壁纸预览
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// Every theme and style index used in this form points into these arrays; the card arrays
        /// built from them have the same length and order.
        /// </summary>
        private Theme[] _themes;
        private Style[] _styles;
        /// <summary>
        /// Read once, when the wallpaper page is first built, to get the list of wallpapers.
        /// </summary>
        private WallpaperManager _wallpaperManager;
        /// <summary>
        /// Supplies the starting values for the sound page, which then writes straight into its
        /// properties. StopPreview is called when the form closes and when the user leaves the
        /// sound tab.
        /// </summary>
        private SoundManager _soundManager;
        /// <summary>
        /// Used to find the starting selection indices by name. The style previews are also painted
        /// in this theme's colours.
        /// </summary>
        private Theme _currentTheme;
        private Style _currentStyle;
        /// <summary>
        /// Null until the user clicks a theme card; the public getter returns this value unchanged.
        /// </summary>
        private Theme _selectedTheme;
        private Style _selectedStyle;
        /// <summary>
        /// Null both before any pick and after "no wallpaper" is chosen; _useNoWallpaper tells the
        /// two cases apart.
        /// </summary>
        private WallpaperImage _selectedWallpaper;

        /// <summary>
        /// The five navigation buttons, in tab order 0 to 4; UpdateNavButtons depends on that order
        /// when it highlights one of them.
        /// </summary>
        private Button _navThemeButton;
        private Button _navStyleButton;
        private Button _navWallpaperButton;
        private Button _navSoundButton;
        private Button _navFontButton;
        /// <summary>
        /// Hosts exactly one page at a time; ShowContentPanel clears it and adds the requested
        /// page.
        /// </summary>
        private Panel _contentPanel;

        /// <summary>
        /// Entry i previews _themes[i]; SelectTheme invalidates all of them so the old and new
        /// check marks both repaint.
        /// </summary>
        private PictureBox[] _settingsThemePanels;
        private PictureBox[] _stylePreviewPanels;
        /// <summary>
        /// Entry i matches _wallpaperList[i]. The background loader fills in the Image of each
        /// entry through Invoke.
        /// </summary>
        private PictureBox[] _wallpaperThumbnails;
        private Button _noWallpaperButton;
        private TrackBar _volumeTrackBar;
        private Label _volumePercentLabel;
        private Panel _timerSoundPanel;
        private Panel _endSoundPanel;
        private Button _muteButton;

        // 壁纸网格配置
        private int _thumbWidth = 180;
        /// <summary>
        /// The background loader draws its thumbnail bitmaps at this same width and height, so each
        /// bitmap matches its control's size exactly.
        /// </summary>
        private int _thumbHeight = 100;
        /// <summary>
        /// Halved into a margin on every side, so 15 / 2 = 7 px per side and 14 px between
        /// neighbouring thumbnails.
        /// </summary>
        private int _thumbSpacing = 15;
        private int _thumbColumns = 3;

        /// <summary>
        /// Raised synchronously for each theme, style, wallpaper or font change. Each raise fills
        /// ChangedType and only the field for that kind of change.
        /// </summary>
        public event EventHandler<SettingsChangedEventArgs> SettingsChanged;

        /// <summary>
        /// The pages are built lazily and kept after the user switches away, so their controls and
        /// scroll position survive. Only the page currently shown is a child of the form.
        /// </summary>
        private Panel _themeContentPanel;
        private Panel _styleContentPanel;
        private Panel _wallpaperContentPanel;
        private Panel _soundContentPanel;
        private Panel _fontContentPanel;

        /// <summary>
        /// Font page controls. They are created together in InitializeFontContent and read by
        /// UpdateFontPreview and the reset button.
        /// </summary>
        private ComboBox _fontComboBox;
        private TrackBar _fontSizeTrackBar;
        private Label _fontSizeLabel;
        private Label _fontPreviewLabel;
        /// <summary>
        /// Starts at this fixed name rather than at a value from the host, and the reset button
        /// returns to it.
        /// </summary>
        private string _selectedFontName = "Segoe UI";
        /// <summary>
        /// Passed as the em size to the Font constructor for the preview. It must stay within the
        /// size slider's 20 to 200 range, because it is assigned to the slider's Value.
        /// </summary>
        private int _selectedFontSize = 100; // 默认100px

        // 跟踪当前选中的标签页
        private int _currentTab = 0; // 0=主题, 1=样式, 2=壁纸, 3=声音, 4=字体

        /// <summary>
        /// Stay at 0 when no name matches in the constructor, so the first card then shows the
        /// check mark.
        /// </summary>
        private int _selectedThemeIndex = 0;
        private int _selectedStyleIndex = 0;
        /// <summary>
        /// -1 means no thumbnail is checked. The Paint handlers compare it with their own index,
        /// which is never negative.
        /// </summary>
        private int _selectedWallpaperIndex = -1;
        /// <summary>
        /// Set by the "no wallpaper" button and cleared by SelectWallpaper.
        /// </summary>
        private bool _useNoWallpaper = false;

        // 保存壁纸列表，供点击时使用
        private List<WallpaperImage> _wallpaperList;

        /// <summary>
        /// Stores the inputs and turns the current theme and style into indices by matching Name.
        /// The _selected* fields stay null, so the getters report nothing chosen until the user
        /// clicks. currentTheme and currentStyle are dereferenced, so they must not be null.
        /// </summary>
        public SettingsForm(Theme[] themes, Style[] styles, WallpaperManager wallpaperManager, SoundManager soundManager, Theme currentTheme, Style currentStyle)
        {
            _themes = themes;
            _styles = styles;
            _wallpaperManager = wallpaperManager;
            _soundManager = soundManager;
            _currentTheme = currentTheme;
            _currentStyle = currentStyle;
            _selectedTheme = null;
            _selectedStyle = null;
            _selectedWallpaper = null;

            // 初始化默认选中项
            for (int i = 0; i < themes.Length; i++)
            {
                if (themes[i].Name == currentTheme.Name)
                {
                    _selectedThemeIndex = i;
                    break;
                }
            }

            // Same lookup for styles: the first style whose Name equals the current one.
            for (int i = 0; i < styles.Length; i++)
            {
                if (styles[i].Name == currentStyle.Name)
                {
                    _selectedStyleIndex = i;
                    break;
                }
            }

            // Runs after the indices are set, so the theme page built inside it shows the current
            // theme's check mark on its first paint.
            InitializeComponents();
        }

        /// <summary>
        /// Sets the dialog chrome and builds the navigation column and the content host. It then
        /// shows the theme page, which is the only page built eagerly.
        /// </summary>
        private void InitializeComponents()
        {
            this.Text = "设置";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Size = new Size(900, 650);
            this.BackColor = Color.White;

            // 启用双缓冲，减少闪烁
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();

            // 窗口关闭时停止音频预览
            this.FormClosing += (s, e) => { if (_soundManager != null) _soundManager.StopPreview(); };
            // Only the hosted page is a child of the form, so the others are disposed here.
            this.Disposed += (s, e) =>
            {
                // The array is built when the form is disposed, so it includes pages created after
                // construction; a null entry is a page that was never opened.
                foreach (Panel page in new Panel[] { _themeContentPanel, _styleContentPanel, _wallpaperContentPanel, _soundContentPanel, _fontContentPanel })
                {
                    if (page != null) page.Dispose();
                }
            };

            // 左侧导航面板
            Panel navPanel = new Panel();
            navPanel.Location = new Point(0, 0);
            // The navigation column is 200 px wide, and the content host starts at x = 200 and
            // takes the remaining 700 of the 900-px width.
            navPanel.Size = new Size(200, 600);
            navPanel.BackColor = Color.FromArgb(25, 30, 50);
            this.Controls.Add(navPanel);

            // 标题
            Label titleLabel = new Label();
            titleLabel.Text = "设置";
            titleLabel.Font = new Font("Segoe UI", 18, FontStyle.Bold);
            titleLabel.ForeColor = Color.White;
            titleLabel.Location = new Point(20, 20);
            titleLabel.Size = new Size(160, 40);
            navPanel.Controls.Add(titleLabel);

            // 导航按钮
            _navThemeButton = CreateNavButton("主题", 80, 0);
            _navStyleButton = CreateNavButton("样式", 130, 1);
            _navWallpaperButton = CreateNavButton("壁纸", 180, 2);
            _navSoundButton = CreateNavButton("声音", 230, 3);
            _navFontButton = CreateNavButton("字体", 280, 4);
            navPanel.Controls.Add(_navThemeButton);
            navPanel.Controls.Add(_navStyleButton);
            navPanel.Controls.Add(_navWallpaperButton);
            navPanel.Controls.Add(_navSoundButton);
            navPanel.Controls.Add(_navFontButton);

            // 右侧内容区域
            _contentPanel = new Panel();
            _contentPanel.Location = new Point(200, 0);
            _contentPanel.Size = new Size(700, 600);
            _contentPanel.BackColor = Color.White;
            this.Controls.Add(_contentPanel);

            // 初始化主题内容面板
            InitializeThemeContent();
            _contentPanel.Controls.Add(_themeContentPanel);

            // Must be set before UpdateNavButtons, which reads it to choose the highlighted
            // button.
            _currentTab = 0;
            UpdateNavButtons();
        }

        /// <summary>
        /// Creates one navigation button. Its handlers capture tabIndex directly; the Tag copy is
        /// not read by the code shown.
        /// </summary>
        private Button CreateNavButton(string text, int y, int tabIndex)
        {
            Button btn = new Button();
            btn.Text = text;
            btn.Font = new Font("Segoe UI", 12, FontStyle.Regular);
            btn.Location = new Point(0, y);
            btn.Size = new Size(200, 45);
            btn.BackColor = Color.FromArgb(25, 30, 50);
            btn.ForeColor = Color.FromArgb(180, 180, 200);
            btn.FlatStyle = FlatStyle.Flat;
            btn.FlatAppearance.BorderSize = 0;
            btn.TextAlign = ContentAlignment.MiddleLeft;
            btn.Padding = new Padding(20, 0, 0, 0);
            btn.Tag = tabIndex;

            // Order matters here. The preview is stopped only when leaving tab 3 for another tab,
            // and _currentTab is updated before UpdateNavButtons reads it. Only then is the page
            // swapped. Clicking the active tab just re-adds the same page.
            btn.Click += (s, e) =>
            {
                // 切换到其他标签时停止音频预览
                if (_currentTab == 3 && tabIndex != 3 && _soundManager != null)
                {
                    _soundManager.StopPreview();
                }
                _currentTab = tabIndex;
                UpdateNavButtons();
                ShowContentPanel(tabIndex);
            };

            // The hover colour is applied only to inactive buttons so the active highlight is not
            // overwritten; MouseLeave restores the inactive base colour.
            btn.MouseEnter += (s, e) =>
            {
                if (_currentTab != tabIndex)
                    btn.BackColor = Color.FromArgb(35, 40, 60);
            };

            btn.MouseLeave += (s, e) =>
            {
                if (_currentTab != tabIndex)
                    btn.BackColor = Color.FromArgb(25, 30, 50);
            };

            return btn;
        }

        /// <summary>
        /// Repaints all five buttons from _currentTab: the active one is lighter with white text,
        /// the rest use the base colours.
        /// </summary>
        private void UpdateNavButtons()
        {
            Button[] navButtons = new Button[] { _navThemeButton, _navStyleButton, _navWallpaperButton, _navSoundButton, _navFontButton };
            for (int i = 0; i < navButtons.Length; i++)
            {
                if (i == _currentTab)
                {
                    navButtons[i].BackColor = Color.FromArgb(45, 50, 70);
                    navButtons[i].ForeColor = Color.White;
                    navButtons[i].FlatAppearance.BorderSize = 0;
                }
                else
                {
                    navButtons[i].BackColor = Color.FromArgb(25, 30, 50);
                    navButtons[i].ForeColor = Color.FromArgb(180, 180, 200);
                    navButtons[i].FlatAppearance.BorderSize = 0;
                }
            }
        }

        /// <summary>
        /// Builds the requested page if it is still null, then clears the host and adds that page.
        /// Controls.Clear only detaches the previous page without disposing it, so the page can
        /// return with its state. An index outside 0 to 4 does nothing.
        /// </summary>
        private void ShowContentPanel(int index)
        {
            switch (index)
            {
                case 0:
                    if (_themeContentPanel == null) InitializeThemeContent();
                    _contentPanel.Controls.Clear();
                    _contentPanel.Controls.Add(_themeContentPanel);
                    break;
                case 1:
                    if (_styleContentPanel == null) InitializeStyleContent();
                    _contentPanel.Controls.Clear();
                    _contentPanel.Controls.Add(_styleContentPanel);
                    break;
                case 2:
                    if (_wallpaperContentPanel == null) InitializeWallpaperContent();
                    _contentPanel.Controls.Clear();
                    _contentPanel.Controls.Add(_wallpaperContentPanel);
                    break;
                case 3:
                    if (_soundContentPanel == null) InitializeSoundContent();
                    _contentPanel.Controls.Clear();
                    _contentPanel.Controls.Add(_soundContentPanel);
                    break;
                case 4:
                    if (_fontContentPanel == null) InitializeFontContent();
                    _contentPanel.Controls.Clear();
                    _contentPanel.Controls.Add(_fontContentPanel);
                    break;
            }
        }

        /// <summary>
        /// Builds the font page: a list of installed families, a size slider from 20 to 200, a
        /// preview of "00:00:00" on a dark panel, and a reset button. Every change updates the
        /// preview and then raises a Font change.
        /// </summary>
        private void InitializeFontContent()
        {
            _fontContentPanel = new Panel();
            _fontContentPanel.Location = new Point(0, 0);
            _fontContentPanel.Size = new Size(700, 600);
            _fontContentPanel.BackColor = Color.White;
            _fontContentPanel.AutoScroll = true;

            // 标题
            Label titleLabel = new Label();
            titleLabel.Text = "字体设置";
            titleLabel.Font = new Font("Segoe UI", 16, FontStyle.Bold);
            titleLabel.ForeColor = Color.FromArgb(50, 50, 60);
            titleLabel.Location = new Point(30, 20);
            titleLabel.Size = new Size(200, 35);
            _fontContentPanel.Controls.Add(titleLabel);

            // 字体选择标签
            Label fontLabel = new Label();
            fontLabel.Text = "选择字体:";
            fontLabel.Font = new Font("Segoe UI", 11, FontStyle.Regular);
            fontLabel.ForeColor = Color.FromArgb(60, 60, 70);
            fontLabel.Location = new Point(30, 70);
            fontLabel.Size = new Size(100, 25);
            _fontContentPanel.Controls.Add(fontLabel);

            // 字体下拉框
            _fontComboBox = new ComboBox();
            _fontComboBox.Font = new Font("Segoe UI", 11, FontStyle.Regular);
            _fontComboBox.Location = new Point(30, 100);
            _fontComboBox.Size = new Size(300, 30);
            _fontComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _fontComboBox.BackColor = Color.White;
            _fontComboBox.ForeColor = Color.FromArgb(50, 50, 60);

            // 加载系统字体 - 包括Regular和Bold字重
            System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection();
            // Families that offer neither regular nor bold are skipped, because the preview only
            // tries those two styles.
            foreach (System.Drawing.FontFamily family in fonts.Families)
            {
                // 只添加支持常规或粗体的字体
                if (family.IsStyleAvailable(FontStyle.Regular) || family.IsStyleAvailable(FontStyle.Bold))
                {
                    _fontComboBox.Items.Add(family.Name);
                }
            }

            // 设置默认选中项
            int fontIndex = _fontComboBox.Items.IndexOf(_selectedFontName);
            // Runs before the SelectedIndexChanged handler is attached, so it raises no event.
            // When the default name is not installed, index 0 is shown but _selectedFontName keeps
            // the default name.
            if (fontIndex >= 0) _fontComboBox.SelectedIndex = fontIndex;
            else if (_fontComboBox.Items.Count > 0) _fontComboBox.SelectedIndex = 0;

            // Fires on user choices and on the reset button's index change. It updates the preview
            // first and then reports the new name together with the current size.
            _fontComboBox.SelectedIndexChanged += (s, e) =>
            {
                if (_fontComboBox.SelectedItem != null)
                {
                    _selectedFontName = _fontComboBox.SelectedItem.ToString();
                    UpdateFontPreview();
                    ApplyFontSettings();
                }
            };
            _fontContentPanel.Controls.Add(_fontComboBox);

            // 字体大小标签
            Label sizeLabel = new Label();
            sizeLabel.Text = "字体大小:";
            sizeLabel.Font = new Font("Segoe UI", 11, FontStyle.Regular);
            sizeLabel.ForeColor = Color.FromArgb(60, 60, 70);
            sizeLabel.Location = new Point(30, 150);
            sizeLabel.Size = new Size(100, 25);
            _fontContentPanel.Controls.Add(sizeLabel);

            // 字体大小滑块 - 扩展到200px
            _fontSizeTrackBar = new TrackBar();
            _fontSizeTrackBar.Location = new Point(30, 180);
            _fontSizeTrackBar.Size = new Size(300, 45);
            // Assigning a Value outside Minimum to Maximum throws, so _selectedFontSize must lie
            // in 20 to 200 when it is assigned below.
            _fontSizeTrackBar.Minimum = 20;
            _fontSizeTrackBar.Maximum = 200;
            _fontSizeTrackBar.Value = _selectedFontSize;
            _fontSizeTrackBar.TickFrequency = 10;
            _fontSizeTrackBar.BackColor = Color.White;
            // Attached after Value is set, so building the page raises nothing. The handler uses
            // _fontSizeLabel, which is created further down; that works because the slider only
            // changes after this method returns.
            _fontSizeTrackBar.ValueChanged += (s, e) =>
            {
                _selectedFontSize = _fontSizeTrackBar.Value;
                _fontSizeLabel.Text = _selectedFontSize + "px";
                UpdateFontPreview();
                ApplyFontSettings();
            };
            _fontContentPanel.Controls.Add(_fontSizeTrackBar);

            // 字体大小显示标签
            _fontSizeLabel = new Label();
            _fontSizeLabel.Text = _selectedFontSize + "px";
            _fontSizeLabel.Font = new Font("Segoe UI", 11, FontStyle.Regular);
            _fontSizeLabel.ForeColor = Color.FromArgb(100, 150, 255);
            _fontSizeLabel.Location = new Point(340, 185);
            _fontSizeLabel.Size = new Size(60, 25);
            _fontContentPanel.Controls.Add(_fontSizeLabel);

            // 预览标签
            Label previewLabel = new Label();
            previewLabel.Text = "预览效果:";
            previewLabel.Font = new Font("Segoe UI", 11, FontStyle.Regular);
            previewLabel.ForeColor = Color.FromArgb(60, 60, 70);
            previewLabel.Location = new Point(30, 240);
            previewLabel.Size = new Size(100, 25);
            _fontContentPanel.Controls.Add(previewLabel);

            // 预览区域
            Panel previewPanel = new Panel();
            previewPanel.Location = new Point(30, 270);
            previewPanel.Size = new Size(640, 200);
            previewPanel.BackColor = Color.FromArgb(40, 40, 50);
            previewPanel.BorderStyle = BorderStyle.None;
            _fontContentPanel.Controls.Add(previewPanel);

            // 预览文本
            _fontPreviewLabel = new Label();
            _fontPreviewLabel.Text = "00:00:00";
            _fontPreviewLabel.Location = new Point(0, 0);
            _fontPreviewLabel.Size = new Size(640, 200);
            _fontPreviewLabel.TextAlign = ContentAlignment.MiddleCenter;
            _fontPreviewLabel.ForeColor = Color.White;
            _fontPreviewLabel.BackColor = Color.Transparent;
            UpdateFontPreview();
            previewPanel.Controls.Add(_fontPreviewLabel);

            // 重置按钮
            Button resetButton = new Button();
            resetButton.Text = "恢复默认";
            resetButton.Font = new Font("Segoe UI", 10, FontStyle.Regular);
            resetButton.Location = new Point(30, 490);
            resetButton.Size = new Size(120, 35);
            resetButton.BackColor = Color.FromArgb(200, 200, 210);
            resetButton.ForeColor = Color.FromArgb(60, 60, 70);
            resetButton.FlatStyle = FlatStyle.Flat;
            resetButton.FlatAppearance.BorderSize = 0;
            resetButton.Cursor = Cursors.Hand;
            // Resets both values and pushes them into the controls. Setting SelectedIndex or Value
            // also runs that control's handler whenever the value actually changes, so one reset
            // can raise the Font event up to three times with the same values.
            resetButton.Click += (s, e) =>
            {
                _selectedFontName = "Segoe UI";
                _selectedFontSize = 100;
                int defaultFontIndex = _fontComboBox.Items.IndexOf(_selectedFontName);
                if (defaultFontIndex >= 0) _fontComboBox.SelectedIndex = defaultFontIndex;
                _fontSizeTrackBar.Value = _selectedFontSize;
                _fontSizeLabel.Text = _selectedFontSize + "px";
                UpdateFontPreview();
                ApplyFontSettings();
            };
            _fontContentPanel.Controls.Add(resetButton);
        }

        /// <summary>
        /// Prefers bold and drops to regular only when bold is missing and regular is present; for
        /// example, a regular-only family is previewed as regular. The old font is disposed after
        /// the label takes the new one. If the name cannot be resolved, the catch falls back to
        /// bold Segoe UI at the same size.
        /// </summary>
        private void UpdateFontPreview()
        {
            try
            {
                // Returns without effect while the preview label has not been created yet.
                if (_fontPreviewLabel != null)
                {
                    FontStyle fontStyle = FontStyle.Bold;
                    using (System.Drawing.FontFamily fontFamily = new System.Drawing.FontFamily(_selectedFontName))
                    {
                        if (!fontFamily.IsStyleAvailable(FontStyle.Bold) && fontFamily.IsStyleAvailable(FontStyle.Regular))
                        {
                            fontStyle = FontStyle.Regular;
                        }
                    }
                    // Kept so it can be disposed only after the label already holds its
                    // replacement.
                    Font previousFont = _fontPreviewLabel.Font;
                    _fontPreviewLabel.Font = new Font(_selectedFontName, _selectedFontSize, fontStyle);
                    // The first call finds the shared default font, which must stay.
                    if (previousFont != Control.DefaultFont)
                    {
                        previousFont.Dispose();
                    }
                }
            }
            catch
            {
                // 如果字体不可用，使用默认字体
                _fontPreviewLabel.Font = new Font("Segoe UI", _selectedFontSize, FontStyle.Bold);
            }
        }

        /// <summary>
        /// Always sends both the font name and the size, whichever of the two changed.
        /// </summary>
        private void ApplyFontSettings()
        {
            if (SettingsChanged != null)
            {
                SettingsChanged(this, new SettingsChangedEventArgs
                {
                    ChangedType = SettingsType.Font,
                    FontName = _selectedFontName,
                    FontSize = _selectedFontSize
                });
            }
        }

        /// <summary>
        /// Lays out one card per theme in three columns, each with a pre-rendered preview and a
        /// name label beneath it. For example, i = 4 gives row 1 and column 1, so x = 30 + 200 =
        /// 230 and y = 70 + (120 + 40 + 20) = 250. Cards are 155 tall on a 180 px row pitch.
        /// </summary>
        private void InitializeThemeContent()
        {
            _themeContentPanel = new Panel();
            _themeContentPanel.Location = new Point(0, 0);
            _themeContentPanel.Size = new Size(700, 600);
            _themeContentPanel.BackColor = Color.White;
            _themeContentPanel.AutoScroll = true;

            // 标题
            Label titleLabel = new Label();
            titleLabel.Text = "选择主题";
            titleLabel.Font = new Font("Segoe UI", 16, FontStyle.Bold);
            titleLabel.ForeColor = Color.FromArgb(50, 50, 60);
            titleLabel.Location = new Point(30, 20);
            titleLabel.Size = new Size(200, 35);
            _themeContentPanel.Controls.Add(titleLabel);

            int panelWidth = 180;
            int panelHeight = 120;
            int spacing = 20;
            int startX = 30;
            int startY = 70;
            int columns = 3;

            _settingsThemePanels = new PictureBox[_themes.Length];

            for (int i = 0; i < _themes.Length; i++)
            {
                int row = i / columns;
                int col = i % columns;
                int x = startX + col * (panelWidth + spacing);
                int y = startY + row * (panelHeight + 40 + spacing);

                // 创建主题卡片容器
                Panel cardPanel = new Panel();
                cardPanel.Location = new Point(x, y);
                cardPanel.Size = new Size(panelWidth, panelHeight + 35);
                cardPanel.BackColor = Color.White;

                // 创建主题预览
                PictureBox themePanel = new PictureBox();
                themePanel.Location = new Point(0, 0);
                themePanel.Size = new Size(panelWidth, panelHeight);
                themePanel.BorderStyle = BorderStyle.None;
                themePanel.BackColor = _themes[i].BgColor;
                themePanel.Tag = i;
                themePanel.Cursor = Cursors.Hand;
                themePanel.SizeMode = PictureBoxSizeMode.Normal;

                // 创建预览图像
                Bitmap bitmap = new Bitmap(panelWidth, panelHeight);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                    // 绘制背景
                    g.Clear(_themes[i].BgColor);

                    // 居中绘制计时文本
                    using (Font font = new Font("Arial", 20, FontStyle.Bold))
                    {
                        // Centres the sample from its measured size: x = (180 − width) / 2 and y =
                        // (120 − height) / 2.
                        SizeF textSize = g.MeasureString("00:00:00", font);
                        float textX = (panelWidth - textSize.Width) / 2;
                        float textY = (panelHeight - textSize.Height) / 2;

                        using (SolidBrush brush = new SolidBrush(_themes[i].TextColor))
                        {
                            g.DrawString("00:00:00", font, brush, textX, textY);
                        }
                    }
                }
                themePanel.Image = bitmap;

                // 添加绘制事件处理（用于显示选中框）
                int capturedIndex = i;
                // Reads _selectedThemeIndex on every paint, so Invalidate alone moves the check
                // mark. Only the selected card draws the overlay: a 4 px blue border, a blue 22 px
                // circle at the top right, and a white tick.
                themePanel.Paint += (s, e) =>
                {
                    Graphics g = e.Graphics;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    PictureBox pb = (PictureBox)s;

                    // 如果是选中的主题，绘制蓝色大框
                    if (_selectedThemeIndex == capturedIndex)
                    {
                        // 绘制蓝色边框
                        using (Pen borderPen = new Pen(Color.FromArgb(100, 150, 255), 4))
                        {
                            // The 4 px pen is centred on a rectangle inset by 2, so on a 180 × 120
                            // card the border covers the outer 4 px on every side.
                            g.DrawRectangle(borderPen, 2, 2, pb.Width - 4, pb.Height - 4);
                        }
                        // 绘制选中标记
                        using (SolidBrush checkBg = new SolidBrush(Color.FromArgb(100, 150, 255)))
                        {
                            // On a 180-px-wide card, the circle spans x 154 to 176 and y 2 to 24;
                            // the tick points below fall inside it.
                            g.FillEllipse(checkBg, pb.Width - 26, 2, 22, 22);
                        }
                        using (Pen checkPen = new Pen(Color.White, 2))
                        {
                            g.DrawLines(checkPen, new Point[] {
                                new Point(pb.Width - 20, 10),
                                new Point(pb.Width - 16, 14),
                                new Point(pb.Width - 10, 6)
                            });
                        }
                    }
                };

                // 主题名称
                Label nameLabel = new Label();
                nameLabel.Text = _themes[i].Name;
                nameLabel.Font = new Font("Segoe UI", 10, FontStyle.Regular);
                nameLabel.ForeColor = Color.FromArgb(80, 80, 90);
                nameLabel.TextAlign = ContentAlignment.MiddleCenter;
                nameLabel.Location = new Point(0, panelHeight + 8);
                nameLabel.Size = new Size(panelWidth, 25);
                cardPanel.Controls.Add(nameLabel);

                // Only the preview image takes clicks on this page; the name label and the card
                // have no handler.
                themePanel.Click += (s, e) => SelectTheme(capturedIndex);

                _settingsThemePanels[i] = themePanel;
                cardPanel.Controls.Add(themePanel);
                _themeContentPanel.Controls.Add(cardPanel);
            }
        }

        /// <summary>
        /// Records the index and the theme, then invalidates every card so both the old and the new
        /// selection repaint, and raises a Theme change. Clicking the card that is already selected
        /// raises the event again.
        /// </summary>
        private void SelectTheme(int index)
        {
            _selectedThemeIndex = index;
            _selectedTheme = _themes[index];

            for (int i = 0; i < _settingsThemePanels.Length; i++)
            {
                _settingsThemePanels[i].Invalidate();
            }

            if (SettingsChanged != null)
            {
                SettingsChanged(this, new SettingsChangedEventArgs
                {
                    ChangedType = SettingsType.Theme,
                    Theme = _selectedTheme
                });
            }
        }

        /// <summary>
        /// Lays out one card per style in two columns of 280 × 160, each previewed in
        /// _currentTheme's colours. The theme picked on the theme page does not redraw these
        /// bitmaps. For example, i = 3 gives row 1 and column 1, so x = 40 + 310 = 350 and y = 70 +
        /// 230 = 300.
        /// </summary>
        private void InitializeStyleContent()
        {
            _styleContentPanel = new Panel();
            _styleContentPanel.Location = new Point(0, 0);
            _styleContentPanel.Size = new Size(700, 600);
            _styleContentPanel.BackColor = Color.White;
            _styleContentPanel.AutoScroll = true;

            // 标题
            Label titleLabel = new Label();
            titleLabel.Text = "选择样式";
            titleLabel.Font = new Font("Segoe UI", 16, FontStyle.Bold);
            titleLabel.ForeColor = Color.FromArgb(50, 50, 60);
            titleLabel.Location = new Point(30, 20);
            titleLabel.Size = new Size(200, 35);
            _styleContentPanel.Controls.Add(titleLabel);

            int panelWidth = 280;
            int panelHeight = 160;
            int spacing = 30;
            int startX = 40;
            int startY = 70;
            int columns = 2;

            _stylePreviewPanels = new PictureBox[_styles.Length];

            for (int i = 0; i < _styles.Length; i++)
            {
                int row = i / columns;
                int col = i % columns;
                int x = startX + col * (panelWidth + spacing);
                int y = startY + row * (panelHeight + 40 + spacing);

                Panel cardPanel = new Panel();
                cardPanel.Location = new Point(x, y);
                cardPanel.Size = new Size(panelWidth, panelHeight + 35);
                cardPanel.BackColor = Color.White;

                // 创建样式预览
                PictureBox stylePanel = new PictureBox();
                stylePanel.Location = new Point(0, 0);
                stylePanel.Size = new Size(panelWidth, panelHeight);
                stylePanel.BorderStyle = BorderStyle.None;
                stylePanel.BackColor = _currentTheme.BgColor;
                stylePanel.Tag = i;
                stylePanel.Cursor = Cursors.Hand;
                stylePanel.SizeMode = PictureBoxSizeMode.Normal;

                // 绘制样式预览
                Bitmap bitmap = new Bitmap(panelWidth, panelHeight);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    g.Clear(_currentTheme.BgColor);
                    DrawStylePreview(g, _styles[i], panelWidth, panelHeight);
                }
                stylePanel.Image = bitmap;

                int capturedIndex = i;
                // Same overlay as the theme cards, driven by _selectedStyleIndex.
                stylePanel.Paint += (s, e) =>
                {
                    Graphics g = e.Graphics;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    PictureBox pb = (PictureBox)s;

                    if (_selectedStyleIndex == capturedIndex)
                    {
                        using (Pen borderPen = new Pen(Color.FromArgb(100, 150, 255), 4))
                        {
                            g.DrawRectangle(borderPen, 2, 2, pb.Width - 4, pb.Height - 4);
                        }
                        using (SolidBrush checkBg = new SolidBrush(Color.FromArgb(100, 150, 255)))
                        {
                            g.FillEllipse(checkBg, pb.Width - 26, 2, 22, 22);
                        }
                        using (Pen checkPen = new Pen(Color.White, 2))
                        {
                            g.DrawLines(checkPen, new Point[] {
                                new Point(pb.Width - 20, 10),
                                new Point(pb.Width - 16, 14),
                                new Point(pb.Width - 10, 6)
                            });
                        }
                    }
                };

                // 样式名称
                Label nameLabel = new Label();
                nameLabel.Text = _styles[i].Name;
                nameLabel.Font = new Font("Segoe UI", 11, FontStyle.Regular);
                nameLabel.ForeColor = Color.FromArgb(80, 80, 90);
                nameLabel.TextAlign = ContentAlignment.MiddleCenter;
                nameLabel.Location = new Point(0, panelHeight + 8);
                nameLabel.Size = new Size(panelWidth, 25);
                cardPanel.Controls.Add(nameLabel);

                // Both the preview and the name label select the style.
                stylePanel.Click += (s, e) => SelectStyle(capturedIndex);
                nameLabel.Click += (s, e) => SelectStyle(capturedIndex);

                _stylePreviewPanels[i] = stylePanel;
                cardPanel.Controls.Add(stylePanel);
                _styleContentPanel.Controls.Add(cardPanel);
            }
        }

        /// <summary>
        /// Draws one style sample by StyleType: Classic is centred text, FlipCard is five digit
        /// tiles with a colon, and CircleRing is a ring with a three-quarter arc. Any other type
        /// leaves only the cleared background.
        /// </summary>
        private void DrawStylePreview(Graphics g, Style style, int width, int height)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(_currentTheme.BgColor);

            string previewText = "00:00";

            if (style.Type == StyleType.Classic)
            {
                using (Font font = new Font("Arial", 24, FontStyle.Bold))
                {
                    SizeF textSize = g.MeasureString(previewText, font);
                    float textX = (width - textSize.Width) / 2;
                    float textY = (height - textSize.Height) / 2;

                    using (SolidBrush brush = new SolidBrush(_currentTheme.TextColor))
                    {
                        g.DrawString(previewText, font, brush, textX, textY);
                    }
                }
            }
            else if (style.Type == StyleType.FlipCard)
            {
                int digitWidth = 30;
                int digitHeight = 45;
                int digitSpacing = 3;
                int colonWidth = 15;
                // Sum of the parts 30·3 + 3·2 + 15 + 30·2 + 3 = 174, so on a 280 × 160 card startX
                // = (280 − 174) / 2 = 53 and startY = (160 − 45) / 2 = 57.
                int totalWidth = digitWidth * 3 + digitSpacing * 2 + colonWidth + digitWidth * 2 + digitSpacing;
                int startX = (width - totalWidth) / 2;
                int startY = (height - digitHeight) / 2;

                string[] digits = new string[] { "0", "0", "0", ":", "0", "0" };
                int x = startX;
                // Each digit tile advances x by 33 (tile plus spacing); the colon advances it by
                // 15 and is drawn centred in its slot.
                for (int i = 0; i < digits.Length; i++)
                {
                    if (digits[i] == ":")
                    {
                        using (Font colonFont = new Font("Segoe UI", 16, FontStyle.Bold))
                        using (SolidBrush colonBrush = new SolidBrush(_currentTheme.TextColor))
                        {
                            StringFormat colonFormat = new StringFormat();
                            colonFormat.Alignment = StringAlignment.Center;
                            colonFormat.LineAlignment = StringAlignment.Center;
                            // Integer halves give a colon centre at x + 7 and at y = 57 + 22 = 79
                            // on the standard card.
                            g.DrawString(":", colonFont, colonBrush, x + colonWidth / 2, startY + digitHeight / 2, colonFormat);
                            colonFormat.Dispose();
                        }
                        x += colonWidth;
                    }
                    else
                    {
                        Rectangle rect = new Rectangle(x, startY, digitWidth, digitHeight);
                        using (SolidBrush cardBrush = new SolidBrush(Color.FromArgb(60, 65, 85)))
                        {
                            g.FillRectangle(cardBrush, rect);
                        }
                        using (Pen borderPen = new Pen(_currentTheme.TextColor, 1))
                        {
                            g.DrawRectangle(borderPen, rect);
                        }

                        using (Font digitFont = new Font("Segoe UI", 16, FontStyle.Bold))
                        using (SolidBrush textBrush = new SolidBrush(_currentTheme.TextColor))
                        {
                            StringFormat format = new StringFormat();
                            format.Alignment = StringAlignment.Center;
                            format.LineAlignment = StringAlignment.Center;
                            g.DrawString(digits[i], digitFont, textBrush, rect, format);
                            format.Dispose();
                        }
                        x += digitWidth + digitSpacing;
                    }
                }
            }
            else if (style.Type == StyleType.CircleRing)
            {
                int centerX = width / 2;
                int centerY = height / 2;
                // On a 280 × 160 card the radius is 160 / 3 = 53, and the ring is drawn with an 8
                // px pen.
                int radius = Math.Min(width, height) / 3;

                // 背景圆环
                using (Pen bgPen = new Pen(Color.FromArgb(60, 65, 85), 8))
                {
                    g.DrawEllipse(bgPen, centerX - radius, centerY - radius, radius * 2, radius * 2);
                }

                // 进度圆环
                using (Pen progressPen = new Pen(_currentTheme.TextColor, 8))
                {
                    // Starts at −90°, which is the top, and sweeps 270° clockwise to show a sample
                    // of progress.
                    g.DrawArc(progressPen, centerX - radius, centerY - radius, radius * 2, radius * 2, -90, 270);
                }

                // 中心文本
                using (Font font = new Font("Arial", 16, FontStyle.Bold))
                using (SolidBrush brush = new SolidBrush(_currentTheme.TextColor))
                {
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;
                    g.DrawString(previewText, font, brush, centerX, centerY, format);
                    format.Dispose();
                }
            }
        }

        /// <summary>
        /// Mirrors SelectTheme: it stores the index and the style, invalidates every card so the
        /// check mark moves, and raises a Style change.
        /// </summary>
        private void SelectStyle(int index)
        {
            _selectedStyleIndex = index;
            _selectedStyle = _styles[index];

            for (int i = 0; i < _stylePreviewPanels.Length; i++)
            {
                _stylePreviewPanels[i].Invalidate();
            }

            if (SettingsChanged != null)
            {
                SettingsChanged(this, new SettingsChangedEventArgs
                {
                    ChangedType = SettingsType.Style,
                    Style = _selectedStyle
                });
            }
        }

        /// <summary>
        /// Builds the wallpaper page: a "no wallpaper" button, then a wrapping grid of grey
        /// placeholder thumbnails, one per wallpaper. It finally starts the background loader.
        /// Nothing is checked when the page opens, because _selectedWallpaperIndex starts at −1.
        /// </summary>
        private void InitializeWallpaperContent()
        {
            _wallpaperContentPanel = new Panel();
            _wallpaperContentPanel.Location = new Point(0, 0);
            _wallpaperContentPanel.Size = new Size(700, 600);
            _wallpaperContentPanel.BackColor = Color.White;
            _wallpaperContentPanel.AutoScroll = true;

            // 标题
            Label titleLabel = new Label();
            titleLabel.Text = "选择壁纸";
            titleLabel.Font = new Font("Segoe UI", 16, FontStyle.Bold);
            titleLabel.ForeColor = Color.FromArgb(50, 50, 60);
            titleLabel.Location = new Point(30, 20);
            titleLabel.Size = new Size(200, 35);
            _wallpaperContentPanel.Controls.Add(titleLabel);

            // "不使用壁纸"按钮
            _noWallpaperButton = new Button();
            _noWallpaperButton.Text = "不使用壁纸";
            _noWallpaperButton.Font = new Font("Segoe UI", 10, FontStyle.Regular);
            _noWallpaperButton.Size = new Size(120, 35);
            _noWallpaperButton.Location = new Point(30, 65);
            _noWallpaperButton.BackColor = Color.FromArgb(200, 200, 210);
            _noWallpaperButton.ForeColor = Color.FromArgb(60, 60, 70);
            _noWallpaperButton.FlatStyle = FlatStyle.Flat;
            _noWallpaperButton.FlatAppearance.BorderSize = 0;
            _noWallpaperButton.Click += (s, e) =>
            {
                // Choosing no wallpaper clears both the selected wallpaper and its index. It then
                // repaints the grid so no thumbnail shows a check mark, and reports a change with
                // no wallpaper.
                _useNoWallpaper = true;
                _selectedWallpaper = null;
                _selectedWallpaperIndex = -1;
                UpdateWallpaperSelection();
                // Blue marks the "no wallpaper" state; SelectWallpaper turns the button back to
                // grey.
                _noWallpaperButton.BackColor = Color.FromArgb(100, 150, 255);
                _noWallpaperButton.ForeColor = Color.White;

                if (SettingsChanged != null)
                {
                    SettingsChanged(this, new SettingsChangedEventArgs
                    {
                        ChangedType = SettingsType.Wallpaper,
                        Wallpaper = null
                    });
                }
            };
            _wallpaperContentPanel.Controls.Add(_noWallpaperButton);

            // 壁纸网格面板 - 使用 FlowLayoutPanel 支持自动换行
            FlowLayoutPanel gridPanel = new FlowLayoutPanel();
            gridPanel.Location = new Point(30, 110);
            gridPanel.Size = new Size(650, 450);
            gridPanel.AutoScroll = true;
            gridPanel.BackColor = Color.White;
            gridPanel.FlowDirection = FlowDirection.LeftToRight;
            gridPanel.WrapContents = true;
            gridPanel.Padding = new Padding(10);
            _wallpaperContentPanel.Controls.Add(gridPanel);

            // 获取壁纸列表
            _wallpaperList = _wallpaperManager.GetAllWallpapers();
            int wallpaperCount = _wallpaperList.Count;

            // 预创建所有缩略图控件（先用占位符）
            _wallpaperThumbnails = new PictureBox[wallpaperCount];

            for (int i = 0; i < wallpaperCount; i++)
            {
                PictureBox thumbPanel = new PictureBox();
                thumbPanel.Size = new Size(_thumbWidth, _thumbHeight);
                thumbPanel.SizeMode = PictureBoxSizeMode.Zoom;
                thumbPanel.BorderStyle = BorderStyle.None;
                thumbPanel.Cursor = Cursors.Hand;
                thumbPanel.Tag = i;
                thumbPanel.BackColor = Color.FromArgb(230, 230, 235);
                thumbPanel.Margin = new Padding(_thumbSpacing / 2);

                int capturedThumbIndex = i;
                // Same overlay pattern as the cards, scaled down to a 20 px circle at Width − 24,
                // and driven by _selectedWallpaperIndex.
                thumbPanel.Paint += (s, e) =>
                {
                    Graphics g = e.Graphics;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    PictureBox pb = (PictureBox)s;

                    if (_selectedWallpaperIndex == capturedThumbIndex)
                    {
                        using (Pen checkPen = new Pen(Color.FromArgb(100, 150, 255), 4))
                        {
                            g.DrawRectangle(checkPen, 2, 2, pb.Width - 4, pb.Height - 4);
                        }
                        using (SolidBrush checkBg = new SolidBrush(Color.FromArgb(100, 150, 255)))
                        {
                            g.FillEllipse(checkBg, pb.Width - 24, 2, 20, 20);
                        }
                        using (Pen checkMark = new Pen(Color.White, 2))
                        {
                            g.DrawLines(checkMark, new Point[] {
                                new Point(pb.Width - 18, 8),
                                new Point(pb.Width - 15, 11),
                                new Point(pb.Width - 10, 5)
                            });
                        }
                    }
                };

                // Passes both the index, which drives the check mark, and the wallpaper item,
                // which is reported in the event.
                thumbPanel.Click += (s, e) => SelectWallpaper(capturedThumbIndex, _wallpaperList[capturedThumbIndex]);

                _wallpaperThumbnails[i] = thumbPanel;
                gridPanel.Controls.Add(thumbPanel);
            }

            // 异步加载所有缩略图
            LoadWallpaperThumbnailsAsync();
        }

        /// <summary>
        /// 异步加载所有壁纸缩略图 - 在后台线程中分批处理
        /// </summary>
        private void LoadWallpaperThumbnailsAsync()
        {
            // 在后台线程中加载所有壁纸
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    int batchSize = 6; // 每批处理6张壁纸
                    int totalCount = _wallpaperList.Count;

                    for (int batchStart = 0; batchStart < totalCount; batchStart += batchSize)
                    {
                        // Clamps the last batch to the end of the list.
                        int batchEnd = Math.Min(batchStart + batchSize, totalCount);

                        // 处理当前批次
                        for (int i = batchStart; i < batchEnd; i++)
                        {
                            // A copy of the loop index, so the delegate below captures this pass's
                            // value.
                            int thumbIndex = i;
                            string imagePath = _wallpaperList[i].Path;

                            try
                            {
                                if (System.IO.File.Exists(imagePath))
                                {
                                    // The stream and the decoded image are both disposed once the
                                    // thumbnail has been drawn, so the file is not held open; only
                                    // thumbBmp is kept.
                                    using (System.IO.FileStream fs = new System.IO.FileStream(imagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                                    using (Image img = Image.FromStream(fs, false, false)) // 不使用EmbeddedColorManagement
                                    {
                                        // 创建缩略图
                                        Bitmap thumbBmp = new Bitmap(_thumbWidth, _thumbHeight);
                                        using (Graphics g = Graphics.FromImage(thumbBmp))
                                        {
                                            // 使用低质量插值以提升速度
                                            g.InterpolationMode = InterpolationMode.Low;
                                            g.SmoothingMode = SmoothingMode.HighSpeed;
                                            g.PixelOffsetMode = PixelOffsetMode.HighSpeed;
                                            // Drawing into the full fixed rectangle stretches the
                                            // image to 180 × 100 without keeping its aspect ratio.
                                            g.DrawImage(img, new Rectangle(0, 0, _thumbWidth, _thumbHeight));
                                        }

                                        // 在UI线程中更新图片
                                        this.Invoke((MethodInvoker)delegate
                                        {
                                            // Skips the assignment when the target picture box has
                                            // already been disposed.
                                            if (_wallpaperThumbnails[thumbIndex] != null && !_wallpaperThumbnails[thumbIndex].IsDisposed)
                                            {
                                                _wallpaperThumbnails[thumbIndex].Image = thumbBmp;
                                            }
                                        });
                                    }
                                }
                            }
                            catch
                            {
                                // 加载失败，保持占位符
                            }
                        }

                        // 批次间短暂延迟，让UI有时间刷新
                        System.Threading.Thread.Sleep(10);
                    }
                }
                catch
                {
                    // 整体加载失败，静默处理
                }
            });
        }

        /// <summary>
        /// Records the chosen thumbnail and item and leaves the no-wallpaper state, restoring that
        /// button's grey. It then repaints the grid and raises a Wallpaper change with the item.
        /// </summary>
        private void SelectWallpaper(int index, WallpaperImage wallpaper)
        {
            _selectedWallpaperIndex = index;
            _selectedWallpaper = wallpaper;
            _useNoWallpaper = false;
            _noWallpaperButton.BackColor = Color.FromArgb(200, 200, 210);
            _noWallpaperButton.ForeColor = Color.FromArgb(60, 60, 70);

            UpdateWallpaperSelection();

            if (SettingsChanged != null)
            {
                SettingsChanged(this, new SettingsChangedEventArgs
                {
                    ChangedType = SettingsType.Wallpaper,
                    Wallpaper = _selectedWallpaper
                });
            }
        }

        /// <summary>
        /// Invalidates every thumbnail; each Paint handler then decides from
        /// _selectedWallpaperIndex whether to draw the check mark.
        /// </summary>
        private void UpdateWallpaperSelection()
        {
            for (int i = 0; i < _wallpaperThumbnails.Length; i++)
            {
                _wallpaperThumbnails[i].Invalidate();
            }
        }

        /// <summary>
        /// Builds the sound page: a volume slider, a mute toggle, two rows of sound buttons and a
        /// tick-interval slider. Every control writes straight into SoundManager and raises no
        /// SettingsChanged event.
        /// </summary>
        private void InitializeSoundContent()
        {
            _soundContentPanel = new Panel();
            _soundContentPanel.Location = new Point(0, 0);
            _soundContentPanel.Size = new Size(700, 600);
            _soundContentPanel.BackColor = Color.White;
            _soundContentPanel.AutoScroll = true;
            _soundContentPanel.SuspendLayout();

            // 标题
            Label titleLabel = new Label();
            titleLabel.Text = "声音设置";
            titleLabel.Font = new Font("Segoe UI", 16, FontStyle.Bold);
            titleLabel.ForeColor = Color.FromArgb(50, 50, 60);
            titleLabel.Location = new Point(30, 20);
            titleLabel.Size = new Size(200, 35);
            _soundContentPanel.Controls.Add(titleLabel);

            // Running top edge. The sections land at y = 70, 105, 165, 200, 330, 365, 455 and 490
            // as each block adds its height.
            int y = 70;

            // ===== 音量控制 =====
            Label volumeLabel = new Label();
            volumeLabel.Text = "音量控制";
            volumeLabel.Font = new Font("Segoe UI", 13, FontStyle.Bold);
            volumeLabel.ForeColor = Color.FromArgb(60, 60, 70);
            volumeLabel.Location = new Point(30, y);
            volumeLabel.Size = new Size(200, 30);
            _soundContentPanel.Controls.Add(volumeLabel);
            y += 35;

            _volumeTrackBar = new TrackBar();
            _volumeTrackBar.Location = new Point(30, y);
            _volumeTrackBar.Size = new Size(350, 45);
            _volumeTrackBar.Minimum = 0;
            _volumeTrackBar.Maximum = 100;
            // Volume must lie in 0 to 100 or this assignment throws. The handler is attached
            // afterwards, so building the page writes nothing back.
            _volumeTrackBar.Value = _soundManager.Volume;
            _volumeTrackBar.TickFrequency = 10;
            _volumeTrackBar.BackColor = Color.White;
            // Each slider step sets Volume at once and refreshes the percent label.
            _volumeTrackBar.ValueChanged += (s, e) =>
            {
                _soundManager.Volume = _volumeTrackBar.Value;
                _volumePercentLabel.Text = _volumeTrackBar.Value + "%";
            };
            _soundContentPanel.Controls.Add(_volumeTrackBar);

            _volumePercentLabel = new Label();
            _volumePercentLabel.Text = _soundManager.Volume + "%";
            _volumePercentLabel.Font = new Font("Segoe UI", 13, FontStyle.Bold);
            _volumePercentLabel.ForeColor = Color.FromArgb(80, 80, 90);
            _volumePercentLabel.Location = new Point(390, y);
            _volumePercentLabel.Size = new Size(60, 30);
            _soundContentPanel.Controls.Add(_volumePercentLabel);

            // 静音按钮
            _muteButton = new Button();
            _muteButton.Text = _soundManager.IsMuted ? "🔇 已静音" : "🔊 声音开启";
            _muteButton.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            _muteButton.Size = new Size(120, 35);
            _muteButton.Location = new Point(460, y);
            _muteButton.BackColor = _soundManager.IsMuted ? Color.FromArgb(220, 100, 100) : Color.FromArgb(100, 180, 100);
            _muteButton.ForeColor = Color.White;
            _muteButton.FlatStyle = FlatStyle.Flat;
            _muteButton.FlatAppearance.BorderSize = 0;
            // Flips IsMuted and then reads it back to choose the text and colour, so the button
            // shows whatever state SoundManager reports.
            _muteButton.Click += (s, e) =>
            {
                _soundManager.IsMuted = !_soundManager.IsMuted;
                _muteButton.Text = _soundManager.IsMuted ? "🔇 已静音" : "🔊 声音开启";
                _muteButton.BackColor = _soundManager.IsMuted ? Color.FromArgb(220, 100, 100) : Color.FromArgb(100, 180, 100);
            };
            _soundContentPanel.Controls.Add(_muteButton);
            y += 60;

            // ===== 计时器运行声音 =====
            Label timerLabel = new Label();
            timerLabel.Text = "计时器声音";
            timerLabel.Font = new Font("Segoe UI", 12, FontStyle.Bold);
            timerLabel.ForeColor = Color.FromArgb(60, 60, 70);
            timerLabel.Location = new Point(30, y);
            timerLabel.Size = new Size(200, 30);
            _soundContentPanel.Controls.Add(timerLabel);
            y += 35;

            _timerSoundPanel = new Panel();
            _timerSoundPanel.Location = new Point(30, y);
            _timerSoundPanel.Size = new Size(620, 120);
            _timerSoundPanel.BackColor = Color.FromArgb(245, 245, 250);
            _timerSoundPanel.SuspendLayout();

            // An array position is cast to TimerSoundType, so these names must follow that enum's
            // numeric order from 0 to 10.
            string[] timerNames = { "经典滴答", "时钟滴答", "节拍器", "数字蜂鸣", "轻柔点击", "弹出声", "木块声", "轻柔铃声", "水滴声", "叮声", "手指敲击" };
            Button[] timerButtons = new Button[timerNames.Length];
            for (int i = 0; i < timerNames.Length; i++)
            {
                Button btn = new Button();
                btn.Text = timerNames[i];
                btn.Font = new Font("Segoe UI", 9, FontStyle.Regular);
                btn.Size = new Size(90, 30);
                // Six per row on a 100 px pitch and 45 px rows; for example, i = 7 is placed at
                // (110, 55). Both rows fit in the 120 px panel.
                btn.Location = new Point(10 + (i % 6) * 100, 10 + (i / 6) * 45);
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderSize = 0;
                btn.UseVisualStyleBackColor = false;
                // Highlights the button whose position equals the current TimerSound value.
                bool selected = i == (int)_soundManager.TimerSound;
                btn.BackColor = selected ? Color.FromArgb(100, 150, 255) : Color.FromArgb(220, 220, 230);
                btn.ForeColor = selected ? Color.White : Color.FromArgb(60, 60, 70);
                int soundIndex = i;
                // Sets the sound type first, then calls TestTimerSound, then recolours the row.
                btn.Click += (s, e) =>
                {
                    _soundManager.TimerSound = (TimerSoundType)soundIndex;
                    _soundManager.TestTimerSound();
                    UpdateSoundButtons(_timerSoundPanel, soundIndex);
                };
                timerButtons[i] = btn;
            }
            // Adds the buttons in array order, which makes each button's child index equal its
            // sound index; UpdateSoundButtons depends on this.
            _timerSoundPanel.Controls.AddRange(timerButtons);
            _timerSoundPanel.ResumeLayout(false);
            _soundContentPanel.Controls.Add(_timerSoundPanel);
            y += 130;

            // ===== 结束声音 =====
            Label endLabel = new Label();
            endLabel.Text = "结束声音";
            endLabel.Font = new Font("Segoe UI", 12, FontStyle.Bold);
            endLabel.ForeColor = Color.FromArgb(60, 60, 70);
            endLabel.Location = new Point(30, y);
            endLabel.Size = new Size(200, 30);
            _soundContentPanel.Controls.Add(endLabel);
            y += 35;

            _endSoundPanel = new Panel();
            _endSoundPanel.Location = new Point(30, y);
            _endSoundPanel.Size = new Size(620, 80);
            _endSoundPanel.BackColor = Color.FromArgb(245, 245, 250);
            _endSoundPanel.SuspendLayout();

            // Cast to EndSoundType by position, as with the timer sounds; six names fill a single
            // row of the 80 px panel.
            string[] endNames = { "风铃声", "铃声", "鸟鸣声", "钢琴音", "轻柔提示", "水晶音" };
            Button[] endButtons = new Button[endNames.Length];
            for (int i = 0; i < endNames.Length; i++)
            {
                Button btn = new Button();
                btn.Text = endNames[i];
                btn.Font = new Font("Segoe UI", 9, FontStyle.Regular);
                btn.Size = new Size(90, 30);
                btn.Location = new Point(10 + (i % 6) * 100, 10 + (i / 6) * 45);
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderSize = 0;
                btn.UseVisualStyleBackColor = false;
                bool selected = i == (int)_soundManager.EndSound;
                btn.BackColor = selected ? Color.FromArgb(100, 150, 255) : Color.FromArgb(220, 220, 230);
                btn.ForeColor = selected ? Color.White : Color.FromArgb(60, 60, 70);
                int soundIndex = i;
                // Sets the end sound first, then calls TestEndSound, then recolours the row.
                btn.Click += (s, e) =>
                {
                    _soundManager.EndSound = (EndSoundType)soundIndex;
                    _soundManager.TestEndSound();
                    UpdateSoundButtons(_endSoundPanel, soundIndex);
                };
                endButtons[i] = btn;
            }
            _endSoundPanel.Controls.AddRange(endButtons);
            _endSoundPanel.ResumeLayout(false);
            _soundContentPanel.Controls.Add(_endSoundPanel);
            y += 90;

            // ===== 声音节奏 =====
            Label rhythmLabel = new Label();
            rhythmLabel.Text = "声音节奏";
            rhythmLabel.Font = new Font("Segoe UI", 12, FontStyle.Bold);
            rhythmLabel.ForeColor = Color.FromArgb(60, 60, 70);
            rhythmLabel.Location = new Point(30, y);
            rhythmLabel.Size = new Size(200, 30);
            _soundContentPanel.Controls.Add(rhythmLabel);
            y += 35;

            TrackBar rhythmTrackBar = new TrackBar();
            rhythmTrackBar.Location = new Point(30, y);
            rhythmTrackBar.Size = new Size(350, 45);
            // The interval is in milliseconds, from 200 to 5000; TickInterval must lie in that
            // range when it is assigned to Value.
            rhythmTrackBar.Minimum = 200;
            rhythmTrackBar.Maximum = 5000;
            rhythmTrackBar.Value = _soundManager.TickInterval;
            rhythmTrackBar.TickFrequency = 500;
            rhythmTrackBar.BackColor = Color.White;

            Label rhythmValueLabel = new Label();
            // Shown in seconds with one decimal; for example, 1500 ms reads "1.5 秒/次".
            rhythmValueLabel.Text = (_soundManager.TickInterval / 1000.0).ToString("F1") + " 秒/次";
            rhythmValueLabel.Font = new Font("Segoe UI", 12, FontStyle.Bold);
            rhythmValueLabel.ForeColor = Color.FromArgb(80, 80, 90);
            rhythmValueLabel.Location = new Point(390, y);
            rhythmValueLabel.Size = new Size(100, 30);
            _soundContentPanel.Controls.Add(rhythmValueLabel);

            // Attached after the initial Value, so only the user's moves write TickInterval and
            // update the label.
            rhythmTrackBar.ValueChanged += (s, e) =>
            {
                _soundManager.TickInterval = rhythmTrackBar.Value;
                rhythmValueLabel.Text = (rhythmTrackBar.Value / 1000.0).ToString("F1") + " 秒/次";
            };
            _soundContentPanel.Controls.Add(rhythmTrackBar);

            // Layout was suspended while the controls were added; the layout pass runs once here.
            _soundContentPanel.ResumeLayout(false);
            _soundContentPanel.PerformLayout();
        }

        /// <summary>
        /// Recolours one panel's buttons, treating child index i as sound index i. This holds only
        /// while the panel contains just the buttons added in order.
        /// </summary>
        private void UpdateSoundButtons(Panel panel, int selectedIndex)
        {
            for (int i = 0; i < panel.Controls.Count; i++)
            {
                Button btn = panel.Controls[i] as Button;
                if (btn != null)
                {
                    if (i == selectedIndex)
                    {
                        btn.BackColor = Color.FromArgb(100, 150, 255);
                        btn.ForeColor = Color.White;
                    }
                    else
                    {
                        btn.BackColor = Color.FromArgb(220, 220, 230);
                        btn.ForeColor = Color.FromArgb(60, 60, 70);
                    }
                }
            }
        }

        /// <summary>
        /// Null unless the user clicked a theme card; later clicks replace the value.
        /// </summary>
        public Theme SelectedTheme
        {
            get { return _selectedTheme; }
        }

        /// <summary>
        /// Null unless the user clicked a style card or its label.
        /// </summary>
        public Style SelectedStyle
        {
            get { return _selectedStyle; }
        }

        /// <summary>
        /// Null both before any pick and after "no wallpaper"; use UseNoWallpaper to tell the two
        /// apart.
        /// </summary>
        public WallpaperImage SelectedWallpaper
        {
            get { return _selectedWallpaper; }
        }

        /// <summary>
        /// True from a "no wallpaper" click until a thumbnail is chosen.
        /// </summary>
        public bool UseNoWallpaper
        {
            get { return _useNoWallpaper; }
        }
    }
}
