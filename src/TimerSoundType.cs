namespace FocusLock
{
    /// <summary>
    /// Values are implicit and sequential, so appending keeps existing numbers stable.
    /// </summary>
    public enum TimerSoundType
    {
        /// <summary>
        /// As member zero, ClassicTick is what an unassigned field of this type holds.
        /// </summary>
        ClassicTick,        // Traditional tick
        ClockTick,          // Traditional clock tick
        Metronome,          // Metronome-style click
        DigitalBeep,        // Digital/electronic beep
        SoftClick,          // Soft, gentle click
        Pop,               // Light pop sound
        WoodBlock,         // Wooden block sound
        SoftBell,          // Soft bell ring
        WaterDrop,         // Water drop sound
        Ding,              // Classic ding
        FingerTap,         // Finger tap sound
    }
}
