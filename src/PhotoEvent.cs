namespace Reptile
{
    /// <summary>
    /// Values index the photo stats trackers.
    /// </summary>
    public enum PhotoEvent
    {
        PHOTO_TAKEN = 0
    }
}
