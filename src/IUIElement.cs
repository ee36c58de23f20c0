using UnityEngine;

namespace Reptile
{
    /// <summary>
    /// A piece of UI that can be activated and gives the object to focus first.
    /// </summary>
    public interface IUIElement
    {
        bool IsEnabled { get; set; }
        bool AllowMouseInput { get; }

        void Activate();
        void Deactivate();
        GameObject GetFirstFocusGameObject();
        GameObject GetRoot();
    }
}
