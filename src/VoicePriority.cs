namespace Reptile
{
    /// <summary>
    /// A voice line interrupts the one playing only when its priority is higher.
    /// </summary>
    public enum VoicePriority
    {
        MOVEMENT,
        BOOST_TRICK,
        DIE
    }
}
