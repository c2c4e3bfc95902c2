using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The dialogs share one X display and message queue, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FocusLock.Tests
{
    /// <summary>
    /// Drives the dialogs as a user would: finds controls by their text and clicks them.
    /// </summary>
    internal static class Ui
    {
        private static readonly MethodInfo OnClick = typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);

        public static IEnumerable<Control> All(Control root)
        {
            foreach (Control child in root.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child)) yield return grandChild;
            }
        }

        public static T Find<T>(Control root, string text) where T : Control
        {
            return All(root).OfType<T>().First(control => control.Text == text);
        }

        public static void Click(Control control)
        {
            OnClick.Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Pumps the message loop until the condition holds, so that work the dialog hands to
        /// the UI thread with Invoke can finish.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "focuslock-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes small PNG pictures of distinct colours into a folder.
        /// </summary>
        public static string[] MakePictures(string folder, int count)
        {
            string[] paths = new string[count];
            for (int i = 0; i < count; i++)
            {
                paths[i] = Path.Combine(folder, "picture" + i + ".png");
                using (Bitmap bitmap = new Bitmap(64, 36))
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.FromArgb(40 * i % 256, 100, 200));
                    bitmap.Save(paths[i], System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            return paths;
        }
    }

    /// <summary>
    /// Runs stubs/wallpaper_server.py on a free loopback port over a folder of pictures, and
    /// points WallpaperManager at it.
    /// </summary>
    internal sealed class ArchiveServer : IDisposable
    {
        private readonly Process _process;

        public ArchiveServer(string pictureFolder)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "wallpaper_server.py"))) root = Path.GetDirectoryName(root);

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _process = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" \"{1}\" {2}", Path.Combine(root, "stubs", "wallpaper_server.py"), pictureFolder, port))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            _process.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("FOCUSLOCK_WALLPAPER_SERVER", "http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
