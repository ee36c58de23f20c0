/*
 * Plays one serialized clip through a serialized AudioSource in step with a
 * FixedFramerateSequence. Start subscribes four handlers to the sequence's play, pause, resume and
 * stop events. Play assigns the clip and starts it, Pause pauses it, Resume calls Play on the
 * source again, and Stop stops it.
 */
using UnityEngine;

namespace Reptile
{
    public class CutsceneAudioTrack : MonoBehaviour
    {
        [SerializeField] private AudioSource source;
        [SerializeField] private AudioClip track;

        [SerializeField] private FixedFramerateSequence fixedFramerateSequence;

        private void Start()
        {
            // Subscribing in Start means every Awake has already run, so any events that
            // FixedFramerateSequence.Awake had to create are in place.
            fixedFramerateSequence.onPlay.AddListener(Play);
            fixedFramerateSequence.onPause.AddListener(Pause);
            fixedFramerateSequence.onResume.AddListener(Resume);
            fixedFramerateSequence.onStop.AddListener(Stop);
        }

        private void Play()
        {
            source.clip = track;
            source.Play();
        }

        private void Pause()
        {
            source.Pause();
        }

        private void Resume()
        {
            source.Play();
        }

        private void Stop()
        {
            source.Stop();
        }
    }
}
