/*
 * Six end sounds, implicitly valued 0 to 5 in declaration order.
 */
namespace FocusLock
{
    public enum EndSoundType
    {
        WindChime,
        Bell,
        BirdChirp,
        Piano,
        SoftAlert,
        Crystal
    }
}
