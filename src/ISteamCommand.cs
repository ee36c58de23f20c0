namespace Reptile
{
    /// <summary>
    /// A Steam call submitted once and then tracked until its callback arrives.
    /// </summary>
    public interface ISteamCommand
    {
        bool IsValid { get; }
        bool IsExecuted { get; set; }
        bool IsDone { get; set; }
    }
}
