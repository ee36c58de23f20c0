/*
 * Names tracks that a music library can add or start by ID.
 */
namespace Reptile
{
    public enum MusicTrackID
    {
        Silence_Music,
        MainMenu_Music,
        Prelude_Music,
        Hideout_Mixtape
    }
}
