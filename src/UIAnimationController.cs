/*
 * Plays all DOTweenAnimation components under this object as one animation, forward or backward,
 * and raises OnAnimationStarted and OnAnimationEnded around it. The components are gathered in
 * Awake. The first play in either direction runs a coroutine that waits for the active animations
 * to create their tweens, then tags them and picks the longest forward and backward ones; later
 * plays start at once. The end event rides on a single tween: the longest forward one completing,
 * or the longest backward one rewinding. Each handler removes itself after firing and is detached
 * before the other direction starts.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Reptile
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIAnimationController : MonoBehaviour
    {
        public delegate void AnimationStartedDelegate();

        public event AnimationStartedDelegate OnAnimationStarted;
        public event AnimationStartedDelegate OnAnimationEnded;
        public const string ANIMATION_TWEEN_ID = "Animation_";

        public Menu useFromMenu;
        public bool IsPlayingAnimation => isPlayingAnimation;

        /// <summary>
        /// Set when the initialization wait finishes; after that, plays skip the coroutine.
        /// </summary>
        private bool animationsInitialized;
        /// <summary>
        /// True from the start of a play until the tracked end callback fires; an empty animation
        /// list never sets it.
        /// </summary>
        private bool isPlayingAnimation;
        private DOTweenAnimation longestForwardAnimation;
        private DOTweenAnimation longestBackwardAnimation;
        private DOTweenAnimation[] animations;

        /// <summary>
        /// With no animations, OnAnimationEnded fires immediately so listeners are not left
        /// waiting; OnAnimationStarted is not raised in that case.
        /// </summary>
        public void PlayAnimation()
        {
            if (animations == null || animations.Length == 0)
            {
                TriggerAnimationEndedEvent();
                return;
            }

            if (!animationsInitialized)
            {
                StartCoroutine(PlayAnimationOnInitialized());
            }
            else
            {
                PlayAllAnimationsForward();
            }
        }

        public void PlayAnimationBackward()
        {
            if (animations == null || animations.Length == 0)
            {
                TriggerAnimationEndedEvent();
                return;
            }

            if (!animationsInitialized)
            {
                StartCoroutine(PlayAnimationBackwardOnInitialized());
            }
            else
            {
                PlayAllAnimationsBackward();
            }
        }

        public void RecreateAllTweens()
        {
            for (int i = 0; i < animations.Length; i++)
            {
                animations[i].DOKill();
                animations[i].CreateTween();
            }
        }

        public void CompleteAllTweens()
        {
            for (int i = 0; i < animations.Length; i++)
            {
                // Jumps each tween to its own duration, which is its end point, with andPlay set
                // to true.
                animations[i].tween.Goto(animations[i].duration, true);
            }
        }

        private void Awake()
        {
            animations = GetComponentsInChildren<DOTweenAnimation>();
        }

        private void AssignUIIDToTweens()
        {
            for (int i = 0; i < animations.Length; i++)
            {
                if (animations[i] == null)
                {
                    continue;
                }

                // Every animation gets the same id, for example "Animation_PauseMenu" for an
                // object named PauseMenu.
                animations[i].id = ANIMATION_TWEEN_ID + gameObject.name;
            }
        }

        private void FindLongestAnimations()
        {
            // Forward length counts delay plus duration, backward length counts duration only, and
            // the strict > keeps the first of equal candidates. For example, A (0.5 s, delay 0.4)
            // and B (0.8 s, no delay) give A as forward at 0.9 and B as backward at 0.8.
            float longestForwardDuration = 0;
            float longestBackwardDuration = 0;
            for (int i = 0; i < animations.Length; i++)
            {
                float forwardDuration = animations[i].duration + animations[i].delay;
                if (forwardDuration > longestForwardDuration)
                {
                    longestForwardDuration = forwardDuration;
                    longestForwardAnimation = animations[i];
                }

                if (animations[i].duration > longestBackwardDuration)
                {
                    longestBackwardDuration = animations[i].duration;
                    longestBackwardAnimation = animations[i];
                }
            }
        }

        private IEnumerator PlayAnimationOnInitialized()
        {
            isPlayingAnimation = true;

            yield return WaitForAnimationInitialization();

            AssignUIIDToTweens();
            FindLongestAnimations();
            PlayAllAnimationsForward();
        }

        private IEnumerator WaitForAnimationInitialization()
        {
            for (int i = 0; i < animations.Length; i++)
            {
                // Objects inactive on themselves are not waited for; for each of the others, the
                // loop checks once per frame until TweenCreated is true.
                if (!animations[i].gameObject.activeSelf)
                {
                    continue;
                }

                while (!animations[i].TweenCreated)
                {
                    yield return null;
                }
            }

            animationsInitialized = true;
        }

        private IEnumerator PlayAnimationBackwardOnInitialized()
        {
            isPlayingAnimation = true;
            yield return WaitForAnimationInitialization();
            AssignUIIDToTweens();
            FindLongestAnimations();
            PlayAllAnimationsBackward();
        }

        private void PlayAllAnimationsForward()
        {
            isPlayingAnimation = true;
            // The rewind handler is detached before Rewind because DOTween fires onRewind on a
            // Rewind call, which would otherwise raise OnAnimationEnded here.
            longestBackwardAnimation.tween.onRewind -= OnAnimationRewinded;
            for (int i = 0; i < animations.Length; i++)
            {
                // Rewinding first makes every forward play restart each tween from its beginning.
                animations[i].tween.Rewind();
                animations[i].tween.PlayForward();
            }

            SetupPlayForwardEvents();
        }

        private void PlayAllAnimationsBackward()
        {
            isPlayingAnimation = true;
            // Backward play does not rewind, so each tween reverses from wherever it currently is.
            for (int i = 0; i < animations.Length; i++)
            {
                animations[i].tween.PlayBackwards();
            }

            SetupPlayBackwardEvents();
        }

        private void SetupPlayForwardEvents()
        {
            if (OnAnimationStarted != null)
            {
                OnAnimationStarted();
            }

            // Detaching before re-attaching leaves exactly one completion handler, however often
            // play is called.
            longestBackwardAnimation.tween.onRewind -= OnAnimationRewinded;
            longestForwardAnimation.tween.onComplete -= OnAnimationCompleted;
            longestForwardAnimation.tween.onComplete += OnAnimationCompleted;
        }

        private void SetupPlayBackwardEvents()
        {
            if (OnAnimationStarted != null)
            {
                OnAnimationStarted();
            }

            longestForwardAnimation.tween.onComplete -= OnAnimationCompleted;
            longestBackwardAnimation.tween.onRewind -= OnAnimationRewinded;
            longestBackwardAnimation.tween.onRewind += OnAnimationRewinded;
        }

        /// <summary>
        /// Clears the playing flag, detaches itself and then raises OnAnimationEnded.
        /// </summary>
        private void OnAnimationCompleted()
        {
            isPlayingAnimation = false;
            longestForwardAnimation.tween.onComplete -= OnAnimationCompleted;
            TriggerAnimationEndedEvent();
        }

        private void TriggerAnimationEndedEvent()
        {
            if (OnAnimationEnded != null)
            {
                OnAnimationEnded();
            }
        }

        private void OnAnimationRewinded()
        {
            isPlayingAnimation = false;
            longestBackwardAnimation.tween.onRewind -= OnAnimationRewinded;
            if (OnAnimationEnded != null)
            {
                OnAnimationEnded();
            }
        }
    }
}
