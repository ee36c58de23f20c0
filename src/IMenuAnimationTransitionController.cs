/*
 * Plays menu opening and closing animations, and reports whether one is still playing.
 */
namespace Reptile
{
    public interface IMenuAnimationTransitionController
    {
        bool IsTransitioning { get; }

        void ShowOpeningMenuTransitionAnimation(Menu fromMenu);
        void ShowClosingMenuTransitionAnimation(Menu toMenu);
    }
}
