namespace Reptile
{
    /// <summary>
    /// A progress object with usePhone at NONE (0) starts its sequence without a phone call.
    /// </summary>
    public enum SequenceUsePhone
    {
        NONE = 0
    }
}
