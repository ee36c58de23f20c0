/*
 * Per-playable music timeline state: its clip, playback seconds and a playing flag.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
    public class MusicTimelineBehaviour : PlayableBehaviour
    {
        internal MusicTimelineClip clip;
        internal float playbackSeconds; 
        internal bool isPlaying; 
    }
}
