/*
 * One-method contract for work that can be stopped through InterruptWork.
 */
namespace Reptile
{
    public interface IInterruptable
    {
        void InterruptWork();
    }
}
