/*
 * A subsystem that can describe itself in text and release its resources.
 */
namespace Reptile
{
    public interface ISubsystem
    {
        string GetSubSystemInformation();
        void Dispose();
    }
}
