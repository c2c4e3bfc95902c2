namespace FocusLock
{
    /// <summary>
    /// One picture of the wallpaper library.
    /// </summary>
    public class WallpaperImage
    {
        /// <summary>
        /// The image file on disk.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Where the picture came from, shown under its thumbnail.
        /// </summary>
        public string Source { get; set; }
    }
}
