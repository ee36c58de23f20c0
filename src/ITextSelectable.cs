namespace Reptile
{
    /// <summary>
    /// A selectable whose text follows its selection state.
    /// </summary>
    public interface ITextSelectable
    {
        void ResetSelectableState();
        void EnableSelectableAsRaycastTarget();
        void DisableSelectableAsRaycastTarget();
    }
}
