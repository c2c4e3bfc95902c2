/*
 * Five styles, valued 0 to 4; Classic is the default zero value.
 */
namespace FocusLock
{
    public enum StyleType
    {
        Classic,
        FlipCard,
        CircleRing,
        DigitalCard,
        MinimalRing
    }
}
