/*
 * Playlist identifiers; NONE is the only value declared.
 */
namespace Reptile
{
    public enum PlaylistID
    {
        NONE
    }
}
