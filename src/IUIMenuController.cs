/*
 * Showing and hiding are separate from Activate and Deactivate. ShowMenu and HideMenu return a
 * transition controller, and its IsTransitioning tells when the animation has finished.
 */
using UnityEngine;

namespace Reptile
{
    /// <summary>
    /// A menu the menu navigation stacks, shows and hides.
    /// </summary>
    public interface IUIMenuController
    {
        bool IsEnabled { get; set; }
        bool AlwaysShowOnTop { get; }
        Menu MenuType { get; }
        bool AllowPauseMenu { get; }
        bool AllowPhone { get; }
        bool AllowMouseInput { get; }

        void Activate();
        void Deactivate();
        GameObject GetFirstFocusGameObject();
        GameObject GetLastSelectedObject();
        void SetLastSelectedObject(GameObject lastSelectedObject);
        void OnPressedBackButton();
        IMenuAnimationTransitionController ShowMenu();
        IMenuAnimationTransitionController HideMenu();
    }
}
