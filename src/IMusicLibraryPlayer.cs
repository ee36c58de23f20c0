/*
 * Declares a track library that adds tracks and starts them by object or by MusicTrackID,
 * optionally from a sample offset.
 */
namespace Reptile
{
    public interface IMusicLibraryPlayer
    {
        void AddTrack(MusicTrack musicTrack);
        void AddTrackByID(MusicTrackID musicTrackID);
        void StartTrack(MusicTrack musicTrack, int playbackSamples = 0);
        void StartTrackByID(MusicTrackID musicTrackID, int playbackSamples = 0);
        MusicTrack GetMusicTrackByID(MusicTrackID musicTrackID);
        void Dispose();
    }
}
