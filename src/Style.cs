namespace FocusLock
{
    /// <summary>
    /// A named layout of the countdown display.
    /// </summary>
    public class Style
    {
        public string Name { get; set; }
        public StyleType Type { get; set; }
    }
}
