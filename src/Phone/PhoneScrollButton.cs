using UnityEngine;

namespace Reptile.Phone
{
    /// <summary>
    /// One button of a PhoneScroll. The scroll creates, selects, deselects and updates it; the
    /// subclasses give each step its look.
    /// </summary>
    public class PhoneScrollButton : MonoBehaviour
    {
        public bool IsSelected { get; set; }

        internal void Create()
        {
            OnCreate();
        }

        internal void Select(bool skipAnimations)
        {
            IsSelected = true;
            OnSelect(skipAnimations);
        }

        internal void Deselect(bool skipAnimations)
        {
            IsSelected = false;
            OnDeselect(skipAnimations);
        }

        internal void UpdateButton()
        {
            ConstantUpdate();
        }

        protected virtual void OnCreate()
        {
        }

        protected virtual void OnSelect(bool skipAnimations = false)
        {
        }

        protected virtual void OnDeselect(bool skipAnimations = false)
        {
        }

        /// <summary>
        /// Runs every frame while the button shows content.
        /// </summary>
        protected virtual void ConstantUpdate()
        {
        }
    }
}
