/*
 * Runs the start-up sequence: a logo fades in, waits until Core reports it is initialized, then
 * fades out, and a splash screen fades in with a blinking prompt. Once the splash screen is up,
 * any button press outside a blacklist makes the prompt blink fast, fades the splash screen out
 * and starts user login. A failed login restores the fade images and plays the splash fade-in
 * again, so the player can press again. Each animation step subscribes its end handler through
 * StartAnimation, and most handlers unsubscribe themselves when they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;
using TMPro;

namespace Reptile
{
    public class SplashScreen : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI    introTextField;
        [SerializeField] private TMProLocalizationAddOn introTextFieldLocalization;
        [SerializeField] private GameObject         introTextContainer;
        [SerializeField] private GameObject         logoContainer;
        [SerializeField] private GameObject         splashScreenContainer;
        [SerializeField] private Image              splashScreenFadeInImage;
        [SerializeField] private Image              splashScreenFadeOutImage;

        [SerializeField] private UIAnimationController logoFadeInAnimation;
        [SerializeField] private UIAnimationController logoFadeOutAnimation;
        [SerializeField] private UIAnimationController splashScreenFadeInAnimation;
        [SerializeField] private UIAnimationController splashScreenFadeOutAnimation;
        /// <summary>
        /// Seconds between prompt toggles while idle; blinkIntervalOnPress and blinkCount set the
        /// faster blinking after a press.
        /// </summary>
        public float blinkInterval          = 1.0f;
        public float blinkIntervalOnPress   = 0.075f;
        public float blinkCount             = 6;
        private float blinkTimer            = 0;
        private BaseModule             baseModule; 
        private GameInput           gameInput;
        private UIManager            uIManager;
        private AGameDebug                    gameDebug;
        private Coroutine blinkCoroutine = null;
        
        /// <summary>
        /// Cleared while a login is running and set again when it finishes, so a second fade-out
        /// end cannot start another login in the meantime.
        /// </summary>
        private bool canLoginUser = true;
        private bool isCoreInitialized = false;
        
        /// <summary>
        /// Action ids that do not count as "any button": pause, menu navigation, confirm and
        /// cancel, the menu option actions and a dev scene action.
        /// </summary>
        private readonly List<int> anyButtonDownBlacklist = new List<int>
        {
            (int)CoreInputAction.PAUSE,
            (int)CoreInputAction.PAUSE2,
            (int)CoreInputAction.AcceptMenu,
            (int)CoreInputAction.CancelMenu,
            (int)CoreInputAction.MenuSubmit,
            (int)CoreInputAction.MenuOption1,
            (int)CoreInputAction.MenuOption2,
            (int)CoreInputAction.MenuOption3,
            (int)CoreInputAction.MenuOption4,
            (int)CoreInputAction.MenuLeft,
            (int)CoreInputAction.MenuRight,
            (int)CoreInputAction.DevLoadNextSceneBundle,
        };
        
        private void Awake()
        {
            // Core may be created after this object. In that case setup waits for the
            // OnCoreInitialized event; otherwise it runs now. The logo animation starts either way
            // and is driven by UpdateDotTween until Core is ready.
            if (Core.Instance == null)
                Core.OnCoreInitialized += OnCoreInitialized;
            else
                OnCoreInitialized();
            
            logoContainer.SetActive(true);
            splashScreenContainer.SetActive(false);
            StartAnimation(logoFadeInAnimation, OnLogoFadeInEnded);
        }
        
        /// <summary>
        /// Caches the Core services, localizes the prompt text and limits input to the UI
        /// controller map. Setting isCoreInitialized releases WaitForCoreToLoad and stops the
        /// manual DOTween updates.
        /// </summary>
        private void OnCoreInitialized()
        {
            isCoreInitialized = true;
            Core.OnCoreInitialized -= OnCoreInitialized;
            gameInput = Core.Instance.GameInput;
            baseModule = Core.Instance.BaseModule;
            uIManager = Core.Instance.UIManager;
            gameDebug = Core.Instance.gameDebug;
            
            uIManager.SetLocalizationValueOnUIText(introTextField, Core.Instance.Localizer);
            
            gameInput.DisableAllControllerMaps();
            gameInput.EnableControllerMap(ControllerMapID.UI.ToInt());
        }

        private void OnDestroy()
        {
            // baseModule is only assigned once Core is initialized, so the login event is only
            // unsubscribed in that case.
            if (isCoreInitialized) baseModule.OnUserLoginFinished -= OnUserLoginFinished;
            RemoveRewiredInputListener();
            logoFadeInAnimation.OnAnimationEnded -= OnLogoFadeInEnded;
            logoFadeOutAnimation.OnAnimationEnded -= OnLogoFadeOutEnded;
            splashScreenFadeInAnimation.OnAnimationEnded -= OnSplashScreenFadeInEnded;
            splashScreenFadeOutAnimation.OnAnimationEnded -= OnSplashScreenFadeOutEnded;
            Core.OnCoreInitialized -= OnCoreInitialized;
        }

        private void StartAnimation(UIAnimationController newAnimation, UIAnimationController.AnimationStartedDelegate newListener)
        {
            newAnimation.OnAnimationEnded += newListener;
            newAnimation.PlayAnimation();
        }

        private void RemoveRewiredInputListener()
        {
            // Guarded so that destruction before Core or Rewired is ready does not touch a missing
            // player.
            if (isCoreInitialized && gameInput.IsRewiredInitialized && gameInput.FirstRewiredPlayer != null)
                gameInput.FirstRewiredPlayer.RemoveInputEventDelegate(OnAnyKeyPressed, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
        }

        private void OnLogoFadeInEnded()
        {
            logoFadeInAnimation.OnAnimationEnded -= OnLogoFadeInEnded;
            StartCoroutine(WaitForCoreToLoad());
        }

        /// <summary>
        /// Checks once per frame. The logo fade-out, and with it AddRewiredInputListener, only runs
        /// after Core is ready, so gameInput is assigned by then.
        /// </summary>
        private IEnumerator WaitForCoreToLoad()
        {
            while (!isCoreInitialized)
                yield return null;

            StartAnimation(logoFadeOutAnimation, OnLogoFadeOutEnded);
        }

        private void OnLogoFadeOutEnded()
        {
            logoFadeOutAnimation.OnAnimationEnded -= OnLogoFadeOutEnded;
            StartAnimation(splashScreenFadeInAnimation, OnSplashScreenFadeInEnded);
            logoContainer.SetActive(false);
            splashScreenContainer.SetActive(true);
            introTextContainer.SetActive(true);
            // Input is only listened for once the splash screen is shown, so presses during the
            // logo are ignored.
            AddRewiredInputListener();
        }

        private void OnSplashScreenFadeInEnded()
        {
            splashScreenFadeInAnimation.OnAnimationEnded -= OnSplashScreenFadeInEnded;
        }

        private void AddRewiredInputListener()
        {
            // If Rewired is not ready, no listener is added and key presses go unseen.
            if (gameInput.IsRewiredInitialized)
                gameInput.FirstRewiredPlayer.AddInputEventDelegate(OnAnyKeyPressed, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
        }

        private void OnAnyKeyPressed(InputActionEventData data)
        {
            //reject input when dev menu is open or error needs to be handled
            if(gameDebug.IsShowingDebugMenu || Core.Instance.Platform.ErrorHandler.IsHandlingError)
                return;
            
            // Blacklisted actions are ignored. Any other press starts the blink at most once,
            // because DelayedContinueToGame checks for a running blink.
            if (!anyButtonDownBlacklist.Contains(data.actionId))
                DelayedContinueToGame();
        }

        private void DelayedContinueToGame()
        {
            if (blinkCoroutine == null)
                blinkCoroutine = StartCoroutine(BlinkButtonAndContinue());
        }

        private void ContinueToGame()
        {
            RemoveRewiredInputListener();
            StartAnimation(splashScreenFadeOutAnimation, OnSplashScreenFadeOutEnded);
        }

        /// <summary>
        /// While no press blink is running, toggles the prompt every blinkInterval. Subtracting the
        /// interval keeps the overshoot: with an interval of 1.0, a timer of 1.02 toggles the
        /// prompt and leaves 0.02.
        /// </summary>
        private void Update()
        {
            if (blinkCoroutine == null)
            {
                blinkTimer += Core.dt;

                if (blinkTimer > blinkInterval)
                {
                    blinkTimer -= blinkInterval;

                    introTextContainer.SetActive(!introTextContainer.activeSelf);
                }
            }

            if (!isCoreInitialized)
                UpdateDotTween();
        }
        
        //Make sure our splash screen animations play even when OnCoreInitialized didn't run yet.
        private void UpdateDotTween()
        {
            // DOTween.ManualUpdate takes a scaled delta, here Core.dt, and an unscaled delta,
            // passed as a fixed 1/60 second.
            DOTween.ManualUpdate(Core.dt, 1f / 60f);
        }
            
        /// <summary>
        /// Toggles the prompt every blinkIntervalOnPress until the timer reaches
        /// blinkIntervalOnPress * blinkCount. The frame time is added on each step, so with the
        /// defaults (0.075 and 6, target 0.45) and a dt of 1/60, each step adds about 0.092 and the
        /// loop runs five times, not six.
        /// </summary>
        private IEnumerator BlinkButtonAndContinue()
        {
            bool containerActive = introTextContainer.activeSelf;
            var targetTime = blinkIntervalOnPress * blinkCount;
            var timer = 0f;
            
            while (timer < targetTime)
            {
                containerActive = !containerActive;
                introTextContainer.SetActive(containerActive);
                yield return new WaitForSeconds(blinkIntervalOnPress);
                timer += blinkIntervalOnPress + Core.dt;
            }

            ContinueToGame();
            // Cleared after ContinueToGame so Update resumes idle blinking, which matters when a
            // failed login brings the splash screen back.
            blinkCoroutine = null;
        }

        private void OnSplashScreenFadeOutEnded()
        {
            LoginUser();
        }

        private void LoginUser()
        {
            if (!canLoginUser)
                return;

            // Subscribes before starting the login so the result event is already handled when it
            // fires.
            baseModule.OnUserLoginFinished += OnUserLoginFinished;
            baseModule.StartLoginAfterIntro();
            canLoginUser = false;
        }

        /// <summary>
        /// On failure the splash screen is reset for another press; on success nothing more happens
        /// here.
        /// </summary>
        private void OnUserLoginFinished(bool success, AUser user)
        {
            baseModule.OnUserLoginFinished -= OnUserLoginFinished;
            canLoginUser = true;
            if (!success) ResetSplashScreenFade();
        }

        /// <summary>
        /// Sets the fade-in image fully opaque and the fade-out image fully transparent, keeping
        /// their RGB, before the fade-in replays and input is listened for again.
        /// </summary>
        private void ResetSplashScreenFade()
        {
            splashScreenFadeInImage.color = new Color(splashScreenFadeInImage.color.r, splashScreenFadeInImage.color.g, splashScreenFadeInImage.color.b, 1);
            splashScreenFadeOutImage.color = new Color(splashScreenFadeOutImage.color.r, splashScreenFadeOutImage.color.g, splashScreenFadeOutImage.color.b, 0);
            StartAnimation(splashScreenFadeInAnimation, OnSplashScreenFadeInEnded);
            AddRewiredInputListener();
        }
    }
}
