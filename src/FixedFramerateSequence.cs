/*
 * Drives a PlayableDirector by hand at a fixed step. Awake puts the director in manual mode and
 * hooks LateUpdateDirector into Core.OnLateUpdate. Each late update then adds Core.dt to a running
 * clock and advances the director's time only in whole steps of 1/targetFPS before evaluating it.
 * Play, Pause, Resume and Stop set the playing and paused flags that gate this advance, and each
 * raises a matching UnityEvent for listeners. Losing application focus hands the director back to
 * unscaled game time, and regaining focus restores manual mode.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Reptile
{
    public class FixedFramerateSequence : MonoBehaviour
    {
        [SerializeField] private float targetFPS = 60f;

        public OnPlay onPlay;
        public OnPause onPause;
        public OnResume onResume;
        public OnStop onStop;
        
        [SerializeField] private PlayableDirector director;

        private bool playing;
        /// <summary>
        /// Starts paused, so nothing advances until Play runs.
        /// </summary>
        private bool paused = true;
        /// <summary>
        /// playTime is the time already handed to the director in whole steps, and gameTime is the
        /// total Core.dt gathered since Play.
        /// </summary>
        private float playTime;
        private float gameTime;
        private float fps;
        
        private void Awake()
        {
            director.timeUpdateMode = DirectorUpdateMode.Manual;
            Core.OnLateUpdate += LateUpdateDirector;
            // Despite its name, fps holds the length of one step in seconds: targetFPS 60 gives
            // about 0.01667.
            fps = 1f / targetFPS;

            // Events left unassigned are created here so that later Invoke calls and AddListener
            // calls from other components have an object to work on.
            if (onPlay == null)
            {
                onPlay = new OnPlay();
            }

            if (onPause == null)
            {
                onPause = new OnPause();
            }

            if (onResume == null)
            {
                onResume = new OnResume();
            }

            if (onStop == null)
            {
                onStop = new OnStop();
            }
            
            // In manual mode the director will not advance by itself, so playOnAwake is honoured
            // by starting the fixed-step playback here.
            if (director.playOnAwake) 
            {
                Play();
            }
        }

        private void OnDestroy()
        {
            // Core.OnLateUpdate is static, so the handler must be removed or the event would keep
            // calling this destroyed component.
            Core.OnLateUpdate -= LateUpdateDirector;
        }

        public void Pause()
        {
            if (!playing)
            {
                return;
            }

            paused = true;
            onPause?.Invoke();
        }

        public void Play()
        {
            // Resets both clocks, but not director.time, so a repeated Play continues from the
            // director's current time.
            gameTime = 0;
            playTime = 0;
            paused = false;
            playing = true;
            onPlay?.Invoke();
        }

        public void Resume()
        {
            if (!playing)
            {
                return;
            }

            onResume?.Invoke();
            paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = true;
            onStop?.Invoke();
        }

        private void LateUpdateDirector()
        {
            if(paused || !playing)
                return;
            
            gameTime += Core.dt;
            
            if(gameTime - playTime >= fps)
            {
                // Example with targetFPS 60: a gap of 0.04 s gives FloorToInt(0.04/0.01667) = 2
                // steps, so playTime and director.time both gain 0.0333 s and the 0.0067 s
                // remainder carries into the next frame.
                int passedFrames = Mathf.FloorToInt((gameTime - playTime) / fps);
                playTime += fps * passedFrames;
                director.time += fps * passedFrames;
            }

            // Evaluate runs every late update, even when no whole step has passed, so the director
            // re-applies its current time.
            director.Evaluate();
        }

        private void OnApplicationFocus(bool focus)
        {
            if (!focus)
            {
                // While the application is unfocused, the director updates itself from unscaled
                // time instead of from LateUpdateDirector.
                director.timeUpdateMode = DirectorUpdateMode.UnscaledGameTime;
            }
            else
            {
                director.timeUpdateMode = DirectorUpdateMode.Manual;
            }
        }
        
        /// <summary>
        /// Parameterless event types, one for each playback transition.
        /// </summary>
        public class OnPlay : UnityEvent {}

        public class OnPause : UnityEvent {}

        public class OnResume : UnityEvent {}

        public class OnStop : UnityEvent {}
    }
}
