using System;

namespace Reptile
{
    /// <summary>
    /// Bits of the pause masks: each reason sets its own bit and the game runs only while no bit
    /// is set. ForceOff holds every bit, so unpausing with it clears all reasons at once.
    /// </summary>
    [Flags]
    public enum PauseType
    {
        None = 0,
        Forced = 1 << 0,
        PauseMenu = 1 << 1,
        Photos = 1 << 2,
        Prompt = 1 << 3,
        GameOver = 1 << 4,
        ForceOff = ~0
    }
}
