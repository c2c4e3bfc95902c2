/*
 * Shows the images held by a WallpaperManager as a scrolling grid of clickable thumbnail tiles,
 * and hands the chosen one back through SelectedWallpaper once the confirm button closes the
 * dialog with DialogResult.OK. The constructor builds the fixed-position controls and then fills
 * the grid. LoadWallpapers rebuilds the grid from the manager's list at startup, after a download
 * and after files are added. Downloads run on a background thread that reports progress to the UI
 * thread through Invoke. Clicking a tile sets the selection and the clear button resets it; each
 * thumbnail is decoded from the file, scaled and center-cropped to 16:9.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FocusLock
{
public class WallpaperSelectorForm : Form
{
    /// <summary>
    /// Supplies the image list; tile i in the grid stands for _manager.Images[i] as it was at the
    /// last LoadWallpapers call.
    /// </summary>
    private WallpaperManager _manager;
    /// <summary>
    /// Null means no wallpaper. It stays null until a tile is clicked, and ClearWallpaper sets it
    /// back to null.
    /// </summary>
    private WallpaperImage _selectedWallpaper;

    private FlowLayoutPanel _imagePanel;
    private Button _confirmButton;
    private Button _refreshButton;
    private Button _addButton;
    private Button _clearButton;
    private Label _infoLabel;
    private ProgressBar _downloadProgressBar;
    private Label _progressLabel;

    /// <summary>
    /// Read by the caller after the dialog closes. Confirming does not require a selection, so an
    /// OK result can come with null here.
    /// </summary>
    public WallpaperImage SelectedWallpaper
    {
        get { return _selectedWallpaper; }
    }

    /// <summary>
    /// -1 means no tile is selected; SelectWallpaper and ClearWallpaper keep it in step with
    /// _selectedWallpaper.
    /// </summary>
    private int _selectedIndex = -1;
    /// <summary>
    /// Holds one PictureBox per tile in grid order. Each box's Parent is its tile panel, which lets
    /// LoadWallpapers find and dispose the old tiles.
    /// </summary>
    private List<PictureBox> _previewBoxes;

    public WallpaperSelectorForm(WallpaperManager manager)
    {
        _manager = manager;
        _previewBoxes = new List<PictureBox>();

        // Must run before LoadWallpapers, which writes to _infoLabel and _imagePanel.
        InitializeComponents();
        LoadWallpapers();
    }

    private void InitializeComponents()
    {
        this.Text = "选择壁纸背景";
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Size = new Size(1000, 720);
        this.BackColor = Color.White;

        Label titleLabel = new Label();
        titleLabel.Text = "选择壁纸背景";
        titleLabel.Font = new Font("Segoe UI", 24, FontStyle.Bold);
        titleLabel.ForeColor = Color.FromArgb(40, 40, 60);
        titleLabel.TextAlign = ContentAlignment.MiddleCenter;
        // The title and info labels span the full 1000-pixel form width, so MiddleCenter centers
        // their text on the form.
        titleLabel.Location = new Point(0, 15);
        titleLabel.Size = new Size(1000, 45);
        this.Controls.Add(titleLabel);

        _infoLabel = new Label();
        _infoLabel.Text = "图片库为空，请点击刷新下载图片";
        _infoLabel.Font = new Font("Segoe UI", 11, FontStyle.Regular);
        _infoLabel.ForeColor = Color.FromArgb(100, 100, 120);
        _infoLabel.TextAlign = ContentAlignment.MiddleCenter;
        _infoLabel.Location = new Point(0, 60);
        _infoLabel.Size = new Size(1000, 25);
        this.Controls.Add(_infoLabel);

        _downloadProgressBar = new ProgressBar();
        // Sits on the same row as the info label and is centered horizontally: 250 + 500 / 2 =
        // 500, half the form width.
        _downloadProgressBar.Location = new Point(250, 62);
        _downloadProgressBar.Size = new Size(500, 20);
        _downloadProgressBar.Minimum = 0;
        _downloadProgressBar.Maximum = 100;
        _downloadProgressBar.Value = 0;
        _downloadProgressBar.Visible = false;
        this.Controls.Add(_downloadProgressBar);

        _progressLabel = new Label();
        _progressLabel.Text = "0%";
        _progressLabel.Font = new Font("Segoe UI", 10, FontStyle.Bold);
        _progressLabel.ForeColor = Color.FromArgb(100, 180, 255);
        _progressLabel.TextAlign = ContentAlignment.MiddleLeft;
        _progressLabel.Location = new Point(760, 62);
        _progressLabel.Size = new Size(50, 20);
        _progressLabel.Visible = false;
        this.Controls.Add(_progressLabel);

        _imagePanel = new FlowLayoutPanel();
        _imagePanel.Location = new Point(20, 95);
        _imagePanel.Size = new Size(960, 480);
        _imagePanel.AutoScroll = true;
        _imagePanel.FlowDirection = FlowDirection.LeftToRight;
        _imagePanel.WrapContents = true;
        _imagePanel.BackColor = Color.FromArgb(245, 245, 245);
        _imagePanel.BorderStyle = BorderStyle.FixedSingle;
        this.Controls.Add(_imagePanel);

        // The buttons form two rows. Refresh and add sit on the top row at x = 120 and 120 + 170 =
        // 290. Clear and confirm sit on the bottom row at the same x values.
        int topY = 590;
        int bottomY = 645;
        int buttonWidth = 140;
        int buttonHeight = 45;
        int leftX = 120;
        int buttonSpacing = 170;

        _refreshButton = new Button();
        _refreshButton.Text = "刷新图片库";
        _refreshButton.Font = new Font("Segoe UI", 12, FontStyle.Bold);
        _refreshButton.Size = new Size(buttonWidth, buttonHeight);
        _refreshButton.Location = new Point(leftX, topY);
        _refreshButton.BackColor = Color.FromArgb(100, 180, 255);
        _refreshButton.ForeColor = Color.White;
        _refreshButton.FlatStyle = FlatStyle.Flat;
        _refreshButton.Click += (s, e) => RefreshWallpapers();
        this.Controls.Add(_refreshButton);

        _addButton = new Button();
        _addButton.Text = "添加图片";
        _addButton.Font = new Font("Segoe UI", 12, FontStyle.Bold);
        _addButton.Size = new Size(buttonWidth, buttonHeight);
        _addButton.Location = new Point(leftX + buttonSpacing, topY);
        _addButton.BackColor = Color.FromArgb(100, 200, 100);
        _addButton.ForeColor = Color.White;
        _addButton.FlatStyle = FlatStyle.Flat;
        _addButton.Click += (s, e) => AddUserImage();
        this.Controls.Add(_addButton);

        _clearButton = new Button();
        _clearButton.Text = "不使用壁纸";
        _clearButton.Font = new Font("Segoe UI", 12, FontStyle.Bold);
        _clearButton.Size = new Size(buttonWidth, buttonHeight);
        _clearButton.Location = new Point(leftX, bottomY);
        _clearButton.BackColor = Color.FromArgb(180, 180, 180);
        _clearButton.ForeColor = Color.White;
        _clearButton.FlatStyle = FlatStyle.Flat;
        _clearButton.Click += (s, e) => ClearWallpaper();
        this.Controls.Add(_clearButton);

        _confirmButton = new Button();
        _confirmButton.Text = "确认选择";
        _confirmButton.Font = new Font("Segoe UI", 14, FontStyle.Bold);
        _confirmButton.Size = new Size(160, 50);
        // Confirm is 160x50, larger than the 140x45 buttons, and moved up 2 pixels so it spans y
        // 643 to 693.
        _confirmButton.Location = new Point(leftX + buttonSpacing, bottomY - 2);
        _confirmButton.BackColor = Color.FromArgb(100, 200, 255);
        _confirmButton.ForeColor = Color.White;
        _confirmButton.FlatStyle = FlatStyle.Flat;
        _confirmButton.Click += (s, e) =>
        {
            // The dialog closes whether or not a tile was chosen; the caller tells the cases apart
            // through SelectedWallpaper.
            DialogResult = DialogResult.OK;
            this.Close();
        };
        this.Controls.Add(_confirmButton);
    }

    private void LoadWallpapers()
    {
        // The grid is always rebuilt from scratch, so the panels and _previewBoxes stay in step
        // with _manager.Images. The old tiles are disposed first, with their thumbnails and the
        // source label's font, which the controls do not dispose themselves.
        foreach (PictureBox box in _previewBoxes)
        {
            if (box.Image != null)
            {
                box.Image.Dispose();
            }
            // Controls[1] is the source label, because LoadWallpapers adds each tile's PictureBox
            // at index 0 and its label at index 1.
            box.Parent.Controls[1].Font.Dispose();
            box.Parent.Dispose();
        }
        // Empties the grid and the list so the tiles built below start again at index 0, matching
        // the indices the click handlers capture.
        _imagePanel.Controls.Clear();
        _previewBoxes.Clear();

        List<WallpaperImage> images = _manager.Images;

        // With no images, only the message changes and the grid stays empty.
        if (images.Count == 0)
        {
            _infoLabel.Text = "图片库为空，请点击\"刷新图片库\"下载图片 (首次使用需要下载)";
            _infoLabel.ForeColor = Color.FromArgb(200, 100, 100);
        }
        else
        {
            _infoLabel.ForeColor = Color.FromArgb(100, 100, 120);
            _infoLabel.Text = string.Format("图片库共有 {0} 张图片 | 来源: Windows聚焦、必应壁纸、预设图片、用户上传", images.Count);

            for (int i = 0; i < images.Count; i++)
            {
                // Copies the loop variable. A for-loop variable is shared across iterations, so
                // lambdas capturing i would all see images.Count once the loop ends.
                int index = i;
                WallpaperImage img = images[i];

                Panel previewPanel = new Panel();
                previewPanel.Size = new Size(200, 135);
                previewPanel.Margin = new Padding(10);
                previewPanel.BackColor = Color.White;
                previewPanel.BorderStyle = BorderStyle.FixedSingle;
                previewPanel.Cursor = Cursors.Hand;
                previewPanel.Tag = i;

                PictureBox previewBox = new PictureBox();
                previewBox.Size = new Size(196, 110);
                previewBox.Location = new Point(2, 2);
                previewBox.SizeMode = PictureBoxSizeMode.Zoom;
                previewBox.BackColor = Color.FromArgb(30, 30, 30);
                
                try
                {
                    // A missing file leaves the box dark with no image, but the tile can still be
                    // clicked.
                    if (System.IO.File.Exists(img.Path))
                    {
                        previewBox.Image = LoadThumbnailLowMemory(img.Path, 196, 110);
                    }
                }
                catch
                {
                    // Any failure while decoding leaves Image null and marks the tile gray; the
                    // null check in LoadWallpapers then skips disposing it.
                    previewBox.BackColor = Color.Gray;
                }
                
                // The box, the label and the panel each get the same handler, because a click on a
                // child control is not passed on to the panel.
                previewBox.Click += (s, e) => SelectWallpaper(index);
                previewPanel.Controls.Add(previewBox);
                _previewBoxes.Add(previewBox);

                // Placed at y = 115, just below the picture, which ends at 2 + 110 = 112.
                Label sourceLabel = new Label();
                sourceLabel.Text = img.Source;
                sourceLabel.Font = new Font("Segoe UI", 9, FontStyle.Regular);
                sourceLabel.ForeColor = Color.FromArgb(100, 100, 100);
                sourceLabel.TextAlign = ContentAlignment.MiddleCenter;
                sourceLabel.Location = new Point(0, 115);
                sourceLabel.Size = new Size(196, 18);
                sourceLabel.BackColor = Color.Transparent;
                sourceLabel.Click += (s, e) => SelectWallpaper(index);
                previewPanel.Controls.Add(sourceLabel);

                previewPanel.Click += (s, e) => SelectWallpaper(index);

                _imagePanel.Controls.Add(previewPanel);
            }
        }
    }

    private void SelectWallpaper(int index)
    {
        _selectedIndex = index;
        // The index is valid only while the manager's list is unchanged since the grid was last
        // built.
        _selectedWallpaper = _manager.Images[index];

        // Relies on child i of _imagePanel being tile i. Only the panel of the selected tile gets
        // a Fixed3D border.
        for (int i = 0; i < _imagePanel.Controls.Count; i++)
        {
            Panel panel = _imagePanel.Controls[i] as Panel;
            if (panel != null)
            {
                if (i == index)
                    panel.BorderStyle = BorderStyle.Fixed3D;
                else
                    panel.BorderStyle = BorderStyle.FixedSingle;
            }
        }
    }

    private void RefreshWallpapers()
    {
        _infoLabel.Text = "正在下载图片...";
        _infoLabel.Visible = true;
        // Disabling the button stops a second download thread from starting while one is running.
        _refreshButton.Enabled = false;
        _downloadProgressBar.Visible = true;
        _downloadProgressBar.Value = 0;
        _progressLabel.Visible = true;
        _progressLabel.Text = "0%";
        // Repaints at once, so the progress controls appear before the worker starts.
        this.Refresh();

        System.Threading.Thread thread = new System.Threading.Thread(() =>
        {
            try
            {
                // Touched only inside the progress callback, which limits how often the UI is
                // updated.
                int lastProgress = 0;
                
                // Runs the download on this worker thread. The callback values are shown as
                // percentages.
                _manager.EnsureMinimumImagesWithProgress(50, (progress) => 
                {
                    // Updates only after a gain of 5 points or at 100 or above. For the values 3,
                    // 5, 7, 10, updates happen at 5 and 10. Each Invoke blocks the worker until
                    // the UI thread has run it.
                    if (progress >= lastProgress + 5 || progress >= 100)
                    {
                        lastProgress = progress;
                        this.Invoke(new Action(() =>
                        {
                            // Clamps values above 100, which ProgressBar.Value would reject with
                            // an exception.
                            _downloadProgressBar.Value = Math.Min(progress, 100);
                            _progressLabel.Text = progress + "%";
                            _infoLabel.Text = string.Format("正在下载图片... ({0}%)", progress);
                        }));
                    }
                });

                // Rebuilds the grid on the UI thread. No tile is highlighted afterwards, but
                // _selectedWallpaper keeps its earlier value.
                this.Invoke(new Action(() =>
                {
                    _downloadProgressBar.Visible = false;
                    _progressLabel.Visible = false;
                    _infoLabel.Visible = true;
                    LoadWallpapers();
                    _refreshButton.Enabled = true;
                }));
            }
            catch (Exception ex)
            {
                // Once the dialog has closed, its window is gone and Invoke would throw here, on
                // the worker thread, ending the process. An update that failed for that reason
                // ends up here too.
                if (!this.IsHandleCreated)
                {
                    return;
                }
                // Hides the progress controls, shows the error message and enables refresh again
                // so the user can retry.
                this.Invoke(new Action(() =>
                {
                    _downloadProgressBar.Visible = false;
                    _progressLabel.Visible = false;
                    _infoLabel.Text = "下载失败: " + ex.Message;
                    _refreshButton.Enabled = true;
                }));
            }
        });

        // A background thread does not keep the process alive once the foreground threads end.
        thread.IsBackground = true;
        thread.Start();
    }

    private void AddUserImage()
    {
        using (OpenFileDialog openFileDialog = new OpenFileDialog())
        {
            openFileDialog.Title = "选择图片";
            openFileDialog.Filter = "图片文件|*.jpg;*.jpeg;*.png;*.bmp|所有文件|*.*";
            openFileDialog.Multiselect = true;
            
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Adds each file on its own. A failure shows one message box for that file and the
                // loop goes on with the rest.
                foreach (string filePath in openFileDialog.FileNames)
                {
                    try
                    {
                        _manager.AddUserImage(filePath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("添加图片失败: " + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // Rebuilds the grid once after all the files, even if every file failed. It is
                // skipped if the file dialog was cancelled.
                LoadWallpapers();
            }
        }
    }

    private void ClearWallpaper()
    {
        // Does not close the dialog. Confirming afterwards returns OK with a null
        // SelectedWallpaper.
        _selectedWallpaper = null;
        _selectedIndex = -1;

        foreach (Control control in _imagePanel.Controls)
        {
            Panel panel = control as Panel;
            if (panel != null)
            {
                panel.BorderStyle = BorderStyle.FixedSingle;
            }
        }
    }

    private Image CreateHighQualityThumbnail(Image original, int width, int height)
    {
        Bitmap thumbnail = new Bitmap(width, height);
        using (Graphics graphics = Graphics.FromImage(thumbnail))
        {
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

            // Crops the source around its center to the target aspect ratio before scaling. For
            // 1920x1080 into 196x110, 1.778 is below 1.782, so newHeight = 1077, y = 1 and the
            // source rectangle is (0, 1, 1920, 1077).
            float originalAspect = (float)original.Width / original.Height;
            float targetAspect = (float)width / height;

            Rectangle sourceRect;
            if (originalAspect > targetAspect)
            {
                int newWidth = (int)(original.Height * targetAspect);
                int x = (original.Width - newWidth) / 2;
                sourceRect = new Rectangle(x, 0, newWidth, original.Height);
            }
            else
            {
                int newHeight = (int)(original.Width / targetAspect);
                int y = (original.Height - newHeight) / 2;
                sourceRect = new Rectangle(0, y, original.Width, newHeight);
            }

            Rectangle destRect = new Rectangle(0, 0, width, height);
            graphics.DrawImage(original, destRect, sourceRect, GraphicsUnit.Pixel);
        }
        return thumbnail;
    }

    private Image LoadThumbnailLowMemory(string path, int width, int height)
    {
        // The decoded Image needs its stream open for as long as it is used. Both are disposed
        // here, and the returned Bitmap is a separate copy, so the file is released when the
        // method returns.
        using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
        using (Image original = Image.FromStream(fs, false, false))
        {
            // Crops to a fixed 16:9 rather than width:height. For the 196x110 tiles the two ratios
            // nearly match.
            float targetAspect = 16.0f / 9.0f;
            float originalAspect = (float)original.Width / original.Height;
            
            // Builds an intermediate thumbnail at twice the tile size (392x220), keeping the
            // source aspect. For 4000x3000 (aspect 1.333), the else branch gives thumbWidth =
            // (int)(220 * 1.333) = 293, so the thumbnail is 293x220.
            int thumbWidth = width * 2;
            int thumbHeight = height * 2;
            
            if (originalAspect > targetAspect)
            {
                thumbHeight = (int)(thumbWidth / originalAspect);
            }
            else
            {
                thumbWidth = (int)(thumbHeight * originalAspect);
            }
            
            using (Image thumb = original.GetThumbnailImage(thumbWidth, thumbHeight, null, IntPtr.Zero))
            {
                Bitmap result = new Bitmap(width, height);
                using (Graphics g = Graphics.FromImage(result))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                    Rectangle sourceRect;
                    float thumbAspect = (float)thumb.Width / thumb.Height;
                    // Continuing the example, 293/220 = 1.332 is below 1.778. So newHeight =
                    // (int)(293 / 1.778) = 164 and y = (220 - 164) / 2 = 28. The rectangle (0, 28,
                    // 293, 164) is then stretched into the 196x110 tile.
                    if (thumbAspect > targetAspect)
                    {
                        int newWidth = (int)(thumb.Height * targetAspect);
                        int x = (thumb.Width - newWidth) / 2;
                        sourceRect = new Rectangle(x, 0, newWidth, thumb.Height);
                    }
                    else
                    {
                        int newHeight = (int)(thumb.Width / targetAspect);
                        int y = (thumb.Height - newHeight) / 2;
                        sourceRect = new Rectangle(0, y, thumb.Width, newHeight);
                    }

                    // Fills the bitmap with a dark color first, so any pixels the draw does not
                    // cover are not left transparent.
                    g.Clear(Color.FromArgb(30, 35, 50));
                    g.DrawImage(thumb, new Rectangle(0, 0, width, height), sourceRect, GraphicsUnit.Pixel);
                }
                // The caller owns the returned bitmap; LoadWallpapers disposes it when it rebuilds
                // the grid.
                return result;
            }
        }
    }
}
}
