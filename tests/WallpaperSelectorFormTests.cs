/*
 * Tests WallpaperSelectorForm by building it over a WallpaperManager on a folder and inspecting
 * its controls rather than its fields. The info text is read from the label at (0, 60), and the
 * tiles from the form's only FlowLayoutPanel, where each tile holds a PictureBox first and a
 * source label second. Refresh tests click the refresh button and wait until it is enabled again
 * before reading the grid. The close-during-download case runs CloseDuringADownload.Run in a
 * separate csharp process and judges it by its exit code.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FocusLock.Tests
{
    public class WallpaperSelectorFormTests
    {
        /// <summary>
        /// The label is found by position, not by name, so moving it in the form breaks every test
        /// that reads it; First throws if no label sits there.
        /// </summary>
        private static Label InfoLine(Form form)
        {
            return Ui.All(form).OfType<Label>().First(l => l.Location == new Point(0, 60));
        }

        /// <summary>
        /// Single throws if the form has no FlowLayoutPanel or more than one.
        /// </summary>
        private static FlowLayoutPanel Grid(Form form)
        {
            return Ui.All(form).OfType<FlowLayoutPanel>().Single();
        }

        [Fact]
        public void ShowsTheLibraryWithSourcesAndCount()
        {
            string library = Ui.NewFolder();
            using (WallpaperSelectorForm empty = new WallpaperSelectorForm(new WallpaperManager(library)))
            {
                Assert.StartsWith("图片库为空", InfoLine(empty).Text);
                Assert.Empty(Grid(empty).Controls);
            }

            // The form below gets a second manager over the same folder, so the test expects the
            // added image to be found from the folder's contents, not from this instance.
            WallpaperManager manager = new WallpaperManager(library);
            manager.AddUserImage(Ui.MakePictures(Ui.NewFolder(), 1)[0]);
            using (WallpaperSelectorForm form = new WallpaperSelectorForm(new WallpaperManager(library)))
            {
                Assert.StartsWith("图片库共有 1 张图片", InfoLine(form).Text);
                Control tile = Assert.Single(Grid(form).Controls.Cast<Control>());
                Assert.NotNull(((PictureBox)tile.Controls[0]).Image);
                Assert.Equal("用户上传", tile.Controls[1].Text);
            }
        }

        [Fact]
        public void RefreshDownloadsFromTheArchiveAndFillsTheGrid()
        {
            string pictures = Ui.NewFolder();
            Ui.MakePictures(pictures, 3);
            // The server and the pictures it is given stay alive until the form is disposed, which
            // covers the whole download.
            using (new ArchiveServer(pictures))
            using (WallpaperSelectorForm form = new WallpaperSelectorForm(new WallpaperManager(Ui.NewFolder())))
            {
                form.Show();
                Button refresh = Ui.Find<Button>(form, "刷新图片库");

                Ui.Click(refresh);
                // Checked at once after the click, while the refresh is still running; WaitFor
                // then blocks until the button is enabled again.
                Assert.False(refresh.Enabled);
                Ui.WaitFor(() => refresh.Enabled);

                Assert.Equal(3, Grid(form).Controls.Count);
                Assert.All(Grid(form).Controls.Cast<Control>(), tile => Assert.Equal("必应壁纸", tile.Controls[1].Text));
                Assert.StartsWith("图片库共有 3 张图片", InfoLine(form).Text);
            }
        }

        [Fact]
        public void RefreshWithUnreachableServerShowsTheFailure()
        {
            string pictures = Ui.NewFolder();
            // The server is created and disposed before the form exists, so the refresh runs with
            // no server in place.
            using (new ArchiveServer(pictures))
            {
            }
            using (WallpaperSelectorForm form = new WallpaperSelectorForm(new WallpaperManager(Ui.NewFolder())))
            {
                form.Show();
                Button refresh = Ui.Find<Button>(form, "刷新图片库");

                Ui.Click(refresh);
                Ui.WaitFor(() => refresh.Enabled);

                Assert.StartsWith("下载失败: ", InfoLine(form).Text);
            }
        }

        [Fact]
        public void ClosingDuringADownloadLeavesTheProgramRunning()
        {
            // The test host lets a thread die of an exception unseen, so Mono's csharp runs the
            // steps as a program of its own, which such an exception ends.
            Process program = Process.Start(new ProcessStartInfo("csharp", "-nowarn:1685 -r:FocusLock.Tests.dll -e \"FocusLock.Tests.CloseDuringADownload.Run();\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            // Standard error is read to the end before WaitForExit, so the child cannot block on a
            // full redirected pipe while the parent waits.
            string errors = program.StandardError.ReadToEnd();
            program.WaitForExit();

            // The child's error output becomes the assertion message, so a failure shows why the
            // process ended.
            Assert.True(program.ExitCode == 0, errors);
        }

        [Fact]
        public void ClickingAWallpaperOrNoneThenConfirm()
        {
            string library = Ui.NewFolder();
            WallpaperManager manager = new WallpaperManager(library);
            foreach (string picture in Ui.MakePictures(Ui.NewFolder(), 2)) manager.AddUserImage(picture);
            using (WallpaperSelectorForm form = new WallpaperSelectorForm(manager))
            {
                // Clicks the PictureBox of the second tile; the test expects grid order to match
                // manager.Images order.
                Ui.Click(Grid(form).Controls[1].Controls[0]);
                Ui.Click(Ui.Find<Button>(form, "确认选择"));

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Same(manager.Images[1], form.SelectedWallpaper);
            }
            using (WallpaperSelectorForm form = new WallpaperSelectorForm(manager))
            {
                Ui.Click(Grid(form).Controls[0].Controls[0]);
                // The no-wallpaper button overrides the earlier tile click, so confirming yields a
                // null selection.
                Ui.Click(Ui.Find<Button>(form, "不使用壁纸"));
                Ui.Click(Ui.Find<Button>(form, "确认选择"));

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Null(form.SelectedWallpaper);
            }
        }
    }

    public static class CloseDuringADownload
    {
        public static void Run()
        {
            // Port 0 lets the system choose a free port, and the environment variable then carries
            // that port before the form is built.
            TcpListener archive = new TcpListener(IPAddress.Loopback, 0);
            archive.Start();
            Environment.SetEnvironmentVariable("FOCUSLOCK_WALLPAPER_SERVER", "http://127.0.0.1:" + ((IPEndPoint)archive.LocalEndpoint).Port);
            WallpaperSelectorForm form = new WallpaperSelectorForm(new WallpaperManager(Ui.NewFolder()));
            form.Show();

            Ui.Click(Ui.Find<Button>(form, "刷新图片库"));
            // AcceptTcpClient blocks until the refresh connects, so the dialog is confirmed while
            // that connection is held open.
            using (archive.AcceptTcpClient())
            {
                Ui.Click(Ui.Find<Button>(form, "确认选择"));
            }
            archive.Stop();

            // The download now fails on the worker thread, after the dialog has gone.
            Thread.Sleep(1000);
        }
    }
}
