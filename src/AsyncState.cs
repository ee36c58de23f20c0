/*
 * Tracks a background task: none started, running, or finished.
 */
namespace Reptile
{
    public enum AsyncState
    {
        None,
        RunningTask,
        TaskComplete
    }
}
