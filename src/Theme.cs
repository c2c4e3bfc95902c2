using System.Drawing;

namespace FocusLock
{
    /// <summary>
    /// A colour scheme for the countdown display.
    /// </summary>
    public class Theme
    {
        public string Name { get; set; }
        public Color BgColor { get; set; }
        public Color TextColor { get; set; }
        public Color CircleBgColor { get; set; }
        public Color ProgressColor { get; set; }
    }
}
