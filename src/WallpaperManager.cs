using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace FocusLock
{
    /// <summary>
    /// The wallpaper library: a folder of pictures, filled from the daily-wallpaper archive or
    /// with the user's own files.
    /// </summary>
    public class WallpaperManager
    {
        private const string BingSource = "必应壁纸";
        private const string UserSource = "用户上传";
        private const string BingPrefix = "bing_";
        private const string UserPrefix = "user_";
        private const int PageSize = 8;

        /// <summary>
        /// The environment variable that names the archive server; unset means Bing itself.
        /// </summary>
        private const string ServerVariable = "FOCUSLOCK_WALLPAPER_SERVER";

        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp" };

        private readonly string _folder;

        public List<WallpaperImage> Images { get; private set; }

        public WallpaperManager(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            Images = Directory.GetFiles(folder)
                .Where(IsImageFile)
                .OrderBy(path => path, StringComparer.Ordinal)
                .Select(path => new WallpaperImage
                {
                    Path = path,
                    Source = Path.GetFileName(path).StartsWith(UserPrefix) ? UserSource : BingSource
                })
                .ToList();
        }

        public List<WallpaperImage> GetAllWallpapers()
        {
            return new List<WallpaperImage>(Images);
        }

        /// <summary>
        /// Copies a picture into the library. A file that does not decode as an image is refused.
        /// </summary>
        public void AddUserImage(string filePath)
        {
            try
            {
                using (Image.FromFile(filePath))
                {
                }
            }
            catch (OutOfMemoryException)
            {
                throw new ArgumentException("不是有效的图片文件: " + Path.GetFileName(filePath));
            }

            string extension = IsImageFile(filePath) ? Path.GetExtension(filePath).ToLowerInvariant() : ".png";
            string target = Path.Combine(_folder, UserPrefix + Guid.NewGuid().ToString("N") + extension);
            File.Copy(filePath, target);
            Images.Add(new WallpaperImage { Path = target, Source = UserSource });
        }

        /// <summary>
        /// Downloads archive pages until the library holds at least <paramref name="minimum"/>
        /// pictures, or until a page brings none that the library lacks. Progress is the share of
        /// the minimum reached, in percent, and 100 at the end.
        /// </summary>
        public void EnsureMinimumImagesWithProgress(int minimum, Action<int> progress)
        {
            string server = (Environment.GetEnvironmentVariable(ServerVariable) ?? "https://www.bing.com").TrimEnd('/');
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                for (int index = 0; Images.Count < minimum; index += PageSize)
                {
                    string json = client.DownloadString(string.Format("{0}/HPImageArchive.aspx?format=js&idx={1}&n={2}", server, index, PageSize));
                    Dictionary<string, object> page = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);

                    int added = 0;
                    foreach (Dictionary<string, object> picture in (ArrayList)page["images"])
                    {
                        if (Images.Count >= minimum) break;
                        string url = (string)picture["url"];
                        string address = url.StartsWith("http") ? url : server + url;
                        string target = Path.Combine(_folder, BingPrefix + FileNameOf(address));
                        if (File.Exists(target)) continue;

                        File.WriteAllBytes(target, client.DownloadData(address));
                        Images.Add(new WallpaperImage { Path = target, Source = BingSource });
                        added++;
                        progress(Images.Count * 100 / minimum);
                    }
                    if (added == 0) break;
                }
            }
            progress(100);
        }

        /// <summary>
        /// The picture's file name: the archive's addresses name it in their id parameter, other
        /// addresses in their last path segment.
        /// </summary>
        private static string FileNameOf(string address)
        {
            Uri uri = new Uri(address);
            string name = Path.GetFileName(HttpUtility.ParseQueryString(uri.Query)["id"] ?? Uri.UnescapeDataString(uri.AbsolutePath));
            return IsImageFile(name) ? name : name + ".jpg";
        }

        /// <summary>
        /// Whether the name ends in one of the picture extensions that the library lists.
        /// </summary>
        private static bool IsImageFile(string name)
        {
            return ImageExtensions.Contains(Path.GetExtension(name).ToLowerInvariant());
        }
    }
}
