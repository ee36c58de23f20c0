/*
 * Declares a queue-based music player. It reports its position both in seconds and in samples,
 * gives access to tracks by index, and builds its queue from a playlist, from single tracks or
 * from a stage's chapter music.
 */
namespace Reptile
{
    public interface IMusicPlayer
    {
        int CurrentTrackIndex { get; }
        float CurrentTrackTime { get; }
        /// <summary>
        /// This is the same position as CurrentTrackTime, measured in samples, the unit that
        /// PlayFrom's playbackSamples takes.
        /// </summary>
        int CurrentTrackSamples { get; }
        float CurrentTrackMaxTime { get; }
        int AmountOfTracks { get; }
        bool IsPlaying { get; }

        void Clear();
        void ClearExceptCurrentTrack();
        void Play();
        void Pause();
        void ForcePaused();
        void PlayFrom(int index, int playbackSamples = 0);
        void AttemptStartCurrentTrack();
        MusicTrack GetMusicTrack(int index);
        bool IsCurrentPlayingTrack(MusicTrack track);
        void PlayPlaylist(Playlist playlist);
        void AddMusicTrack(MusicTrack musicTrack);
        void AddAndBufferAsCurrentTrack(MusicTrack musicTrack);
        void RefreshMusicQueueForStage(ChapterMusic chapterMusic, MusicTrack trackToPlay, Stage stage);
        void SetShuffle(bool value);
        bool GetShuffle();
        void Dispose();
    }
}
