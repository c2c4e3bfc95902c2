/*
 * A modal dialog that lets the user pick one of the supplied Style values. Each style is shown as
 * a thumbnail drawn with one shared preview Theme. The constructor stores the styles and theme,
 * then InitializeComponents lays out the form. For each style it renders a bitmap through
 * DrawStylePreview and routes clicks on the image, label and panel to SelectStyle. SelectStyle
 * records the choice and re-borders the thumbnails, and the confirm button sets DialogResult.OK
 * and closes. SelectedStyle holds the last clicked style whichever way the dialog is closed, so
 * callers check DialogResult before reading it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FocusLock
{
    public class StyleSelectorForm : Form
    {
        /// <summary>
        /// Caller's array; its indices line up with _stylePreviewPanels and with the index each
        /// click handler captures.
        /// </summary>
        private Style[] _styles;
        /// <summary>
        /// Starts as the first style and is replaced only by SelectStyle.
        /// </summary>
        private Style _selectedStyle;
        public Style SelectedStyle => _selectedStyle;
        private Panel[] _stylePreviewPanels;
        private Button _confirmButton;
        private int _selectedIndex = 0;
        /// <summary>
        /// Supplies every colour used in the thumbnails: background, text, ring background and
        /// progress.
        /// </summary>
        private Theme _previewTheme;

        public StyleSelectorForm(Style[] styles, Theme previewTheme)
        {
            _styles = styles;
            // Needs a non-empty array: an empty one throws IndexOutOfRangeException here and a
            // null one throws NullReferenceException.
            _selectedStyle = styles[0];
            _previewTheme = previewTheme;
            // Runs after both fields are set because building the thumbnails reads _styles and
            // _previewTheme.
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            this.Text = "选择样式";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            // Controls use absolute coordinates sized to this 800-wide form; for example the
            // 200-wide confirm button sits at x = (800 - 200) / 2 = 300.
            this.Size = new Size(800, 600);
            this.BackColor = Color.White;

            Label title = new Label();
            title.Text = "选择倒计时显示样式";
            title.Font = new Font("Segoe UI", 24, FontStyle.Bold);
            title.ForeColor = Color.FromArgb(40, 40, 60);
            title.TextAlign = ContentAlignment.MiddleCenter;
            title.Location = new Point(0, 20);
            title.Size = new Size(800, 50);
            this.Controls.Add(title);

            Label hintLabel = new Label();
            hintLabel.Text = "样式与主题可以任意组合使用";
            hintLabel.Font = new Font("Segoe UI", 12, FontStyle.Regular);
            hintLabel.ForeColor = Color.FromArgb(100, 100, 120);
            hintLabel.TextAlign = ContentAlignment.MiddleCenter;
            hintLabel.Location = new Point(0, 70);
            hintLabel.Size = new Size(800, 25);
            this.Controls.Add(hintLabel);

            // Each thumbnail takes 200 + 2*15 = 230 by 160 + 2*15 = 190 pixels. Three fit in a
            // 700-wide row (690) and two rows fit in 380, so a seventh style or more scrolls.
            FlowLayoutPanel stylePanel = new FlowLayoutPanel();
            stylePanel.Location = new Point(50, 110);
            stylePanel.Size = new Size(700, 380);
            stylePanel.AutoScroll = true;
            stylePanel.FlowDirection = FlowDirection.LeftToRight;
            stylePanel.WrapContents = true;
            this.Controls.Add(stylePanel);

            _stylePreviewPanels = new Panel[_styles.Length];
            for (int i = 0; i < _styles.Length; i++)
            {
                // Copies the loop variable so each lambda captures its own index; capturing i
                // itself would leave every handler seeing the final value, _styles.Length.
                int index = i;
                Panel previewPanel = new Panel();
                previewPanel.Size = new Size(200, 160);
                previewPanel.Margin = new Padding(15);
                previewPanel.BackColor = Color.Transparent;
                previewPanel.BorderStyle = BorderStyle.None;
                previewPanel.Cursor = Cursors.Hand;
                previewPanel.Tag = i;

                PictureBox stylePreview = new PictureBox();
                stylePreview.Size = new Size(200, 130);
                stylePreview.Location = new Point(0, 0);
                stylePreview.BackColor = _previewTheme.BgColor;
                stylePreview.BorderStyle = BorderStyle.FixedSingle;
                stylePreview.SizeMode = PictureBoxSizeMode.Normal;

                // Matches the picture box size; with SizeMode Normal the image is drawn unscaled
                // from the top-left, so the preview fills the box exactly.
                Bitmap previewBmp = new Bitmap(200, 130);
                using (Graphics g = Graphics.FromImage(previewBmp))
                {
                    g.Clear(_previewTheme.BgColor);
                    DrawStylePreview(g, _styles[i], new Rectangle(0, 0, 200, 130));
                }
                stylePreview.Image = previewBmp;
                // A PictureBox does not dispose its Image, so the bitmap goes with the box.
                stylePreview.Disposed += (s, e) => previewBmp.Dispose();
                // A click on a child control is not raised on its parent panel, so the image, the
                // label and the panel each need their own handler.
                stylePreview.Click += (s, e) => SelectStyle(index);
                previewPanel.Controls.Add(stylePreview);

                Label styleLabel = new Label();
                styleLabel.Text = _styles[i].Name;
                styleLabel.Font = new Font("Segoe UI", 11, FontStyle.Regular);
                styleLabel.ForeColor = Color.FromArgb(60, 60, 60);
                styleLabel.TextAlign = ContentAlignment.MiddleCenter;
                styleLabel.Location = new Point(0, 135);
                styleLabel.Size = new Size(200, 22);
                styleLabel.BackColor = Color.Transparent;
                styleLabel.Click += (s, e) => SelectStyle(index);
                previewPanel.Controls.Add(styleLabel);

                previewPanel.Click += (s, e) => SelectStyle(index);

                // Keeps panels in the same order as _styles. The PictureBox is the panel's first
                // child, which SelectStyle relies on when it reads Controls[0].
                _stylePreviewPanels[i] = previewPanel;
                stylePanel.Controls.Add(previewPanel);
            }

            _confirmButton = new Button();
            _confirmButton.Text = "确认选择";
            _confirmButton.Font = new Font("Segoe UI", 16, FontStyle.Bold);
            _confirmButton.Size = new Size(200, 50);
            _confirmButton.Location = new Point(300, 510);
            _confirmButton.BackColor = Color.FromArgb(100, 200, 255);
            _confirmButton.ForeColor = Color.White;
            _confirmButton.FlatStyle = FlatStyle.Flat;
            _confirmButton.Click += (s, e) =>
            {
                DialogResult = DialogResult.OK;
                Close();
            };
            this.Controls.Add(_confirmButton);

            // Must run after the loop, because SelectStyle walks _stylePreviewPanels and their
            // children; it starts the dialog with the first thumbnail highlighted.
            SelectStyle(0);
        }

        /// <summary>
        /// Draws a fixed sample time into rect in the look of the given style. A StyleType with no
        /// case here leaves only the cleared background. Fonts, brushes, pens and formats are
        /// created and released on each call.
        /// </summary>
        private void DrawStylePreview(Graphics g, Style style, Rectangle rect)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            string time = "00:00";

            switch (style.Type)
            {
                case StyleType.Classic:
                    using (Font font = new Font("Segoe UI", 28, FontStyle.Bold))
                    using (Brush brush = new SolidBrush(_previewTheme.TextColor))
                    {
                        // Centres the text both ways in the whole rect, so the sample time sits in
                        // the middle of the thumbnail.
                        StringFormat format = new StringFormat();
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        g.DrawString(time, font, brush, rect, format);
                        format.Dispose();
                    }
                    break;

                case StyleType.FlipCard:
                    int digitWidth = 35;
                    int digitHeight = 50;
                    int gap = 4;
                    // With a 200x130 rect this gives totalWidth 35*4 + 4*3 + 20 = 172, startX (200
                    // - 172) / 2 = 14 and startY (130 - 50) / 2 = 40. The cards then land at x 14,
                    // 53, 107 and 146, with the colon at 92.
                    int totalWidth = digitWidth * 4 + gap * 3 + 20;
                    int startX = (rect.Width - totalWidth) / 2;
                    int startY = (rect.Height - digitHeight) / 2;

                    string[] chars = { "0", "0", ":", "0", "0" };
                    int x = startX;

                    for (int i = 0; i < chars.Length; i++)
                    {
                        if (chars[i] == ":")
                        {
                            using (Brush brush = new SolidBrush(_previewTheme.TextColor))
                            using (Font font = new Font("Segoe UI", 20, FontStyle.Bold))
                            {
                                StringFormat format = new StringFormat();
                                format.Alignment = StringAlignment.Center;
                                format.LineAlignment = StringAlignment.Center;
                                // This overload takes a point, and the centred format puts the
                                // colon's middle at (x + 5, vertical middle of the cards), inside
                                // the 15-pixel slot that x then skips.
                                g.DrawString(":", font, brush, x + 5, startY + digitHeight / 2, format);
                                format.Dispose();
                            }
                            x += 15;
                        }
                        else
                        {
                            Rectangle digitRect = new Rectangle(x, startY, digitWidth, digitHeight);
                            using (Brush darkBrush = new SolidBrush(Color.FromArgb(60, 60, 80)))
                            using (Brush brush = new SolidBrush(_previewTheme.TextColor))
                            using (Font font = new Font("Segoe UI", 24, FontStyle.Bold))
                            {
                                g.FillRectangle(darkBrush, digitRect);
                                // A gray line across the card's vertical middle splits each digit
                                // into the upper and lower halves of a flip card.
                                g.DrawLine(Pens.Gray, x, startY + digitHeight / 2, x + digitWidth, startY + digitHeight / 2);
                                StringFormat format = new StringFormat();
                                format.Alignment = StringAlignment.Center;
                                format.LineAlignment = StringAlignment.Center;
                                g.DrawString(chars[i], font, brush, digitRect, format);
                                format.Dispose();
                            }
                            x += digitWidth + gap;
                        }
                    }
                    break;

                case StyleType.CircleRing:
                    int circleSize = 100;
                    // A 100-pixel circle in a 200x130 rect starts at (50, 15); centring it keeps
                    // it aligned with the text, which is centred on the whole rect.
                    int circleX = (rect.Width - circleSize) / 2;
                    int circleY = (rect.Height - circleSize) / 2;
                    Rectangle circleRect = new Rectangle(circleX, circleY, circleSize, circleSize);

                    using (Pen bgPen = new Pen(_previewTheme.CircleBgColor, 8))
                    using (Pen fgPen = new Pen(_previewTheme.ProgressColor, 8))
                    using (Brush brush = new SolidBrush(_previewTheme.TextColor))
                    using (Font font = new Font("Segoe UI", 18, FontStyle.Bold))
                    {
                        g.DrawEllipse(bgPen, circleRect);
                        // GDI+ angles run clockwise from the positive x-axis, so -90 starts at the
                        // top and a 270-degree sweep draws three quarters of the ring over the
                        // full background circle.
                        g.DrawArc(fgPen, circleRect, -90, 270);
                        StringFormat format = new StringFormat();
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        g.DrawString(time, font, brush, rect, format);
                        format.Dispose();
                    }
                    break;

                case StyleType.DigitalCard:
                    int cardDigitWidth = 28;
                    int cardDigitHeight = 40;
                    int cardGap = 2;
                    // Here cardTotalWidth is 28*6 + 2*5 + 30 = 208, so cardStartX = (200 - 208) /
                    // 2 = -4. Digits advance by 30 and colons by 12, giving cards at -4, 26, 68,
                    // 98, 140 and 170, so the last one ends at 198. cardStartY is (130 - 40) / 2 =
                    // 45.
                    int cardTotalWidth = cardDigitWidth * 6 + cardGap * 5 + 30;
                    int cardStartX = (rect.Width - cardTotalWidth) / 2;
                    int cardStartY = (rect.Height - cardDigitHeight) / 2;

                    string[] cardChars = { "0", "0", ":", "0", "0", ":", "0", "0" };
                    int cardX = cardStartX;

                    for (int i = 0; i < cardChars.Length; i++)
                    {
                        if (cardChars[i] == ":")
                        {
                            using (Brush brush = new SolidBrush(_previewTheme.TextColor))
                            using (Font font = new Font("Segoe UI", 14, FontStyle.Bold))
                            {
                                StringFormat format = new StringFormat();
                                format.Alignment = StringAlignment.Center;
                                format.LineAlignment = StringAlignment.Center;
                                // As in the flip-card case, the colon is centred on a point 3
                                // pixels into its 12-pixel slot at the cards' vertical middle.
                                g.DrawString(":", font, brush, cardX + 3, cardStartY + cardDigitHeight / 2, format);
                                format.Dispose();
                            }
                            cardX += 12;
                        }
                        else
                        {
                            Rectangle digitRect = new Rectangle(cardX, cardStartY, cardDigitWidth, cardDigitHeight);
                            using (Brush darkBrush = new SolidBrush(Color.FromArgb(50, 50, 70)))
                            using (Brush brush = new SolidBrush(_previewTheme.TextColor))
                            using (Font font = new Font("Segoe UI", 18, FontStyle.Bold))
                            {
                                g.FillRectangle(darkBrush, digitRect);
                                StringFormat format = new StringFormat();
                                format.Alignment = StringAlignment.Center;
                                format.LineAlignment = StringAlignment.Center;
                                g.DrawString(cardChars[i], font, brush, digitRect, format);
                                format.Dispose();
                            }
                            cardX += cardDigitWidth + cardGap;
                        }
                    }
                    break;

                case StyleType.MinimalRing:
                    int minSize = 110;
                    int minX = (rect.Width - minSize) / 2;
                    int minY = (rect.Height - minSize) / 2;
                    // A 110-pixel ring in a 200x130 rect starts at (45, 10) and leaves 10 pixels
                    // above and below.
                    Rectangle minRect = new Rectangle(minX, minY, minSize, minSize);

                    using (Pen bgPen = new Pen(Color.FromArgb(230, 230, 230), 3))
                    using (Pen fgPen = new Pen(_previewTheme.ProgressColor, 3))
                    using (Brush brush = new SolidBrush(_previewTheme.TextColor))
                    using (Font font = new Font("Segoe UI", 20, FontStyle.Regular))
                    {
                        g.DrawEllipse(bgPen, minRect);
                        // Sweeps 200 of 360 degrees clockwise from the top in the theme's progress
                        // colour over a thin light-gray full circle, showing partial progress.
                        g.DrawArc(fgPen, minRect, -90, 200);
                        StringFormat format = new StringFormat();
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        g.DrawString(time, font, brush, rect, format);
                        format.Dispose();
                    }
                    break;
            }
        }

        /// <summary>
        /// Has no bounds check; the index comes only from the captured loop indices and the initial
        /// 0, so it always matches an entry in _styles and _stylePreviewPanels.
        /// </summary>
        private void SelectStyle(int index)
        {
            _selectedIndex = index;
            _selectedStyle = _styles[index];

            // Resets every panel rather than only the previous one, so exactly one thumbnail shows
            // the Fixed3D border after each call.
            for (int i = 0; i < _stylePreviewPanels.Length; i++)
            {
                // Uses `as` plus a null check, so a panel whose first child is not a PictureBox is
                // skipped instead of throwing.
                PictureBox pb = _stylePreviewPanels[i].Controls[0] as PictureBox;
                if (pb != null)
                {
                    if (i == index)
                        pb.BorderStyle = BorderStyle.Fixed3D;
                    else
                        pb.BorderStyle = BorderStyle.FixedSingle;
                }
            }
        }
    }
}
