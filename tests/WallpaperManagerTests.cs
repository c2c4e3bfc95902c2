/*
 * Runs EnsureMinimumImagesWithProgress against a local archive server that serves test pictures,
 * and checks that AddUserImage refuses a file that is not a picture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace FocusLock.Tests
{
    public class WallpaperManagerTests
    {
        [Fact]
        public void DownloadEndsWhenAPageBringsNothingNewAndAddsNoCopies()
        {
            string pictures = Ui.NewFolder();
            // The server offers only ten pictures while the library asks for 50, so the download
            // runs out of new pictures.
            Ui.MakePictures(pictures, 10);
            string library = Ui.NewFolder();
            using (new ArchiveServer(pictures))
            {
                List<int> progress = new List<int>();
                new WallpaperManager(library).EnsureMinimumImagesWithProgress(50, progress.Add);

                Assert.Equal(10, Directory.GetFiles(library).Length);
                // Progress is Images.Count * 100 / 50, so each new picture adds 2, giving 2
                // through 20. A page that brings nothing new then ends the loop, and the final
                // call reports 100.
                Assert.Equal(new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 100 }, progress);

                // A new manager rescans the folder. On the second run every target file already
                // exists, so the first page adds nothing and no copies are written.
                WallpaperManager again = new WallpaperManager(library);
                Assert.Equal(10, again.Images.Count);
                again.EnsureMinimumImagesWithProgress(50, p => { });
                Assert.Equal(10, again.GetAllWallpapers().Count);
                Assert.Equal(10, Directory.GetFiles(library).Length);
            }
        }

        [Fact]
        public void DownloadStopsAtTheMinimum()
        {
            string pictures = Ui.NewFolder();
            Ui.MakePictures(pictures, 10);
            string library = Ui.NewFolder();
            using (new ArchiveServer(pictures))
            {
                WallpaperManager manager = new WallpaperManager(library);
                // The inner loop stops partway through the first page once the count reaches 5.
                manager.EnsureMinimumImagesWithProgress(5, p => { });

                Assert.Equal(5, manager.Images.Count);
                // Downloaded pictures carry the archive source name.
                Assert.All(manager.Images, image => Assert.Equal("必应壁纸", image.Source));
            }
        }

        [Fact]
        public void NonImageIsRefusedWhilePictureIsKept()
        {
            string library = Ui.NewFolder();
            string text = Path.Combine(Ui.NewFolder(), "notes.txt");
            File.WriteAllText(text, "not a picture");
            WallpaperManager manager = new WallpaperManager(library);

            // The text file does not decode as an image, so it is refused before anything is
            // copied.
            Assert.Throws<ArgumentException>(() => manager.AddUserImage(text));
            manager.AddUserImage(Ui.MakePictures(Ui.NewFolder(), 1)[0]);

            // A rescan finds only the copied picture, and its user_ prefix marks it as uploaded by
            // the user.
            WallpaperImage kept = Assert.Single(new WallpaperManager(library).Images);
            Assert.Equal("用户上传", kept.Source);
            Assert.Single(Directory.GetFiles(library));
        }
    }
}
