namespace Reptile
{
    /// <summary>
    /// A player passes PRE_ENTERING, ENTERING, BEGINNING, IN_SEQUENCE and EXITING, and is back at
    /// NONE when the sequence is over.
    /// </summary>
    public enum SequenceState
    {
        NONE,
        PRE_ENTERING,
        ENTERING,
        BEGINNING,
        IN_SEQUENCE,
        EXITING
    }
}
