/*
 * Runs an in-game flip phone as a state machine over PhoneState: it turns the phone on and off,
 * hosts child App components on a back stack, queues app notifications and plays incoming calls.
 * PhoneInit must run first. It registers the apps, builds four paused DOTween sequences on manual
 * update and leaves the phone shutting down. PhoneUpdate then forwards input to the current app
 * while ON and handles open and close input in every state. Notifications and calls run as
 * coroutines that move the open and closed phone transforms and change state. AllowPhone, the
 * sequence-camera methods and HangupCall let outside code hide, show or restore the UI, and
 * Terminate tears everything down.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile.Phone
{
    public class Phone : MonoBehaviour
    {
        /// <summary>
        /// Order matters. The notification states are tested as a range from NOTIFICATION_OUTER to
        /// NOTIFICATION_END, and PeekNotification picks OUTER or INNER by adding 0 or 1 to
        /// NOTIFICATION_OUTER, so inserting or reordering members changes those checks. OFF is the
        /// default value a new instance starts with.
        /// </summary>
        private enum PhoneState
        {
            OFF, BOOTINGUP, ON, SHUTTINGDOWN,
            NOTIFICATION_OUTER, NOTIFICATION_INNER, NOTIFICATION_BEGIN, NOTIFICATION_END,
            BEING_CALLED, IN_CALL
        }
        /// <summary>
        /// Seconds the button sent to OnHoldLeft must be held while ON before the phone closes.
        /// OpenCloseHandeling adds deltaTime / 0.25 per frame, so at 60 fps each frame adds about
        /// 0.067 and the timer passes 1 after 15 frames.
        /// </summary>
        public const float CloseHoldDuration = 0.25f;
        /// <summary>
        /// Scaled by the 0.75 factor in InitTurnOnAnimation before use.
        /// </summary>
        public const float ScreenOnDelay = 0.2f;

        public Vector2 ScreenSize => m_Screen.sizeDelta;
        /// <summary>
        /// True only in the ON state; BOOTINGUP counts as off here, unlike in IsCurrentAppAndOpen.
        /// </summary>
        public bool IsOn => state == PhoneState.ON;
        public bool IsBeingCalled => state == PhoneState.BEING_CALLED;
        public float FoldAmount { get; private set; }
        /// <summary>
        /// Found by the child name "ScreenOverlay" under m_Screen in PhoneInit. The OS sequence
        /// sets it to white and fades it out on every boot.
        /// </summary>
        public Image ScreenOverlay { get; private set; }
        public Statusbar Statusbar => m_Statusbar;
        /// <summary>
        /// Only the home screen counts, and only in the ON state, not while booting or showing a
        /// notification.
        /// </summary>
        public bool IsUsingMinimap => IsOn && m_CurrentApp is AppHomeScreen;
        /// <summary>
        /// Keyed by each app's GameObject name, while OpenApp and GetAppInstance look apps up by
        /// class name, so every app object must be named exactly after its class. Two children with
        /// the same name make Dictionary.Add throw during PhoneInit.
        /// </summary>
        public Dictionary<string, App> AppInstances { get; private set; }

        /// <summary>
        /// Two separate phone visuals. This one slides in for the open phone and is shaken during
        /// open-phone rings and main-screen notifications, while m_PhoneClosedTransform pops up for
        /// outer notifications and closed-phone rings.
        /// </summary>
        [SerializeField] private RectTransform m_PhoneOpenTransform;
        [SerializeField] private RectTransform m_PhoneClosedTransform;
        [SerializeField] private GameObject openPhoneCanvas;
        [SerializeField] private GameObject closedPhoneCanvas;
        [SerializeField] private RectTransform m_Screen;
        [SerializeField] private RectTransform m_NotificationMainScreen;
        [SerializeField] private RectTransform m_NotificationSwiperMain;
        [SerializeField] private RectTransform m_NotificationSwiperOuter;
        [SerializeField] private Statusbar m_Statusbar;

        [SerializeField] private PhoneTransformState m_ClosedState;    //The state when its hidden below the screen
        [SerializeField] private PhoneTransformState m_OpenState;    //The state when its open in normal gameplay
        [SerializeField] private PhoneTransformState m_PopState;    //The state when its popped up a bit for one notification
        [SerializeField] private PhoneTransformState m_RingState;    //The state when being called
        [SerializeField] private PhoneTransformState m_CutsceneOpenState;   //The state when open with a cutscene cam

        /// <summary>
        /// Its PhoneAngle is used as the hidden anchored position of the main notification screen,
        /// and its Position.y as the shown height, rather than as a phone pose.
        /// </summary>
        [SerializeField] private PhoneTransformState m_NotifyMainPopupState;

        private Player player;
        private AudioManager audioManager;
        private GameInput gameInput;

        private App m_CurrentApp;
        /// <summary>
        /// Normalised hold progress; reaching 1 closes the phone. TurnOn, PopUp and the call code
        /// reset it, and the ring loops zero it on every iteration, so a hold that began before
        /// them starts over.
        /// </summary>
        private float m_CloseTimer;
        /// <summary>
        /// Changed only through AllowPhone. While false, input cannot open the phone, repeat rings
        /// are silent, calls cannot be picked up and CheckNotificationAllowed refuses every
        /// notification.
        /// </summary>
        private bool m_PhoneAllowed = true;
        private bool phoneOnBeforeNonallowed = false;
        /// <summary>
        /// Set by HandlePhoneCalling while BEING_CALLED and cleared at the start of each RingPhone.
        /// Either ring loop then treats the call as picked up, provided the phone is allowed.
        /// </summary>
        private bool externalForcedPickup = false;
        /// <summary>
        /// Whether the phone was on when a call arrived. It selects RingOpenPhone over
        /// RingClosedPhone and, in HangupCall, decides whether the phone stays on afterwards.
        /// </summary>
        private bool phoneOpenBeforeCall = false;
        private int enabledMask;

        /// <summary>
        /// All four sequences are built once, paused, not auto-killed and set to manual update.
        /// They are replayed with Restart and advance only through DOTween's manual update until
        /// Terminate kills them.
        /// </summary>
        private Sequence m_PhoneAnimation;
        private Sequence m_PhoneTurnOffAnimation;
        private Sequence m_PhoneRingAnimation;
        private Sequence m_OSSequence;
        /// <summary>
        /// Back stack of the apps left by OpenApp; CloseCurrentApp pops it and ReturnToHome empties
        /// it.
        /// </summary>
        private Stack<App> m_PreviousApps;

        /// <summary>
        /// Overwritten in PhoneInit with the screen's scene scale before the OS sequence captures
        /// it as its tween target.
        /// </summary>
        private float phoneScale = 0.335f;

        private Vector2 originalSwiperPosition;
        private Vector2 originalMainSwiperPosition;
        private Coroutine mainNotificationCoroutine = null;
        private Coroutine outerNotificationCoroutine = null;
        /// <summary>
        /// Ring timing: shake for phoneRingDuration, stay still for phoneRingInterval, then repeat.
        /// RingPhone forces pickup after timesToRing * (1 + 1) seconds, so the default five rings
        /// force it at 10 s.
        /// </summary>
        private float phoneRingIntensity = 5f;
        private float phoneRingDuration = 1f;
        private float phoneRingInterval = 1f;

        /// <summary>
        /// Notification timing: shake by up to ±2.5 units for 0.5 s, then wait 0.5 s for the open
        /// button.
        /// </summary>
        private float phoneNotificationIntensity = 2.5f;
        private float phoneNotificationDuration = 0.5f;
        private float phoneNotificationEndWait = 0.5f;
        /// <summary>
        /// One queued notification. PushNotification treats two entries as duplicates when they
        /// share the same Notification object and equal topBarText, whatever their unlockable.
        /// </summary>
        private struct NotificationInfo
        {
            public Notification notification;
            public string topBarText;
            public AUnlockable unlockable;
        }
        /// <summary>
        /// FIFO of pending notifications, with the head being the one on display. PeekNotification
        /// shows the head without removing it, and PopNotification removes and hides it.
        /// </summary>
        private Queue<NotificationInfo> activeNotifications;

    
        public RectTransform dynamicGameplayScreen;
        public GameObject grafSpotUI;
        public GameObject storySpotUI;
        
        // Main notification specific vars
        private bool showOnMainScreen;
    
        private PhoneState state;
        
        /// <summary>
        /// Order matters. Apps must be registered before OpenApp, both transforms placed before the
        /// sequences capture their targets, and phoneScale read before the OS sequence is built.
        /// state is set to ON first so the final TurnOff passes its guard and plays the turn-off
        /// sequence, whose end callbacks leave the phone OFF with both canvases hidden.
        /// </summary>
        public void PhoneInit(Player setPlayer)
        {
            state = PhoneState.ON;
            player = setPlayer;
            audioManager = Core.Instance.AudioManager;
            gameInput = Core.Instance.GameInput;
            AppInstances = new Dictionary<string, App>();
            // GetComponentsInChildren without includeInactive returns only apps on active objects,
            // so every app must be active when this runs. Each one is deactivated right after
            // registration.
            foreach (App app in GetComponentsInChildren<App>())
            {
                AppInstances.Add(app.name, app);
                // The home screen is skipped here and initialised after the loop, so its Init runs
                // after every other app's.
                if (app.GetType() != typeof(AppHomeScreen)) {
                    app.Init(this, audioManager);
                }

                app.gameObject.SetActive(false);
            }
            
            // Throws if no registered child is named "AppHomeScreen".
            AppInstances["AppHomeScreen"].Init(this, audioManager);
            
            m_PreviousApps = new Stack<App>();
            activeNotifications = new Queue<NotificationInfo>();

            //Set original transforms
            SetPhoneTransformState(m_PhoneOpenTransform, m_ClosedState);
            SetPhoneTransformState(m_PhoneClosedTransform, m_ClosedState);
            // Each outer and main notification resets its swiper to these positions before
            // showing, because opening a notification slides the swiper to its mirrored x.
            originalSwiperPosition = m_NotificationSwiperOuter.anchoredPosition;
            originalMainSwiperPosition = m_NotificationSwiperMain.anchoredPosition;

            openPhoneCanvas.SetActive(false);
            closedPhoneCanvas.SetActive(false);
            ScreenOverlay = m_Screen.Find("ScreenOverlay").GetComponent<Image>();
            phoneScale = m_Screen.localScale.x;

            // Built after the transforms are placed and phoneScale is read, since each tween
            // captures its end values when created.
            InitEnableOSSequence();
            InitTurnOnAnimation();
            InitTurnOffAnimation();
            InitRingAnimation();
            // With no current app, OpenApp enables the home screen directly without pushing
            // anything. TurnOff then moves ON to SHUTTINGDOWN and disables that app again.
            OpenApp(typeof(AppHomeScreen));
	        TurnOff();
        }

        /// <summary>
        /// Disables the current app, terminates every registered app and kills the four sequences.
        /// The stack and queue are nulled, so CloseCurrentApp, ReturnToHome and the notification
        /// methods throw if called afterwards.
        /// </summary>
        public void Terminate()
        {
            m_CurrentApp.OnAppDisable();
            foreach (App app in AppInstances.Values)
            {
                app.Terminate();
            }
            
            
            m_PhoneAnimation.Pause();
            m_PhoneAnimation.Kill();
            m_PhoneTurnOffAnimation.Pause();
            m_PhoneTurnOffAnimation.Kill();
            m_OSSequence.Pause();
            m_OSSequence.Kill();
            m_PhoneRingAnimation.Pause();
            m_PhoneRingAnimation.Kill();

            m_PreviousApps = null;
            activeNotifications = null;
        }

        /// <summary>
        /// Forwards new, held and released presses of four buttons to the app as left, right, up
        /// and down, in that group order each frame. Nothing is forwarded when the app opts out
        /// through HandleInput, player input is off, the player is in a sequence, a notification
        /// state is active, or the current ability is the dance ability. The button sent to
        /// OnHoldLeft is the one OpenCloseHandeling times for closing, so a held left reaches the
        /// app while the close timer fills.
        /// </summary>
        private void GetInput(App app)
        {
            if (!app.HandleInput || !player.userInputEnabled) { return; }
            if (player.IsBusyWithSequence()) { return; }
            if (state >= PhoneState.NOTIFICATION_OUTER && state <= PhoneState.NOTIFICATION_END) { return; }
            if (player.ability == player.danceAbility) { return; }
            if (gameInput.GetButtonNew(57, 0)) { app.OnPressLeft(); }
            if (gameInput.GetButtonNew(29, 0)) { app.OnPressRight(); }
            if (gameInput.GetButtonNew(21, 0)) { app.OnPressUp(); }
            if (gameInput.GetButtonNew(56, 0)) { app.OnPressDown(); }
            if (gameInput.GetButtonHeld(57, 0)) { app.OnHoldLeft(); }
            if (gameInput.GetButtonHeld(29, 0)) { app.OnHoldRight(); }
            if (gameInput.GetButtonHeld(21, 0)) { app.OnHoldUp(); }
            if (gameInput.GetButtonHeld(56, 0)) { app.OnHoldDown(); }
            if (gameInput.GetButtonUp(57, 0)) { app.OnReleaseLeft(); }
            if (gameInput.GetButtonUp(29, 0)) { app.OnReleaseRight(); }
            if (gameInput.GetButtonUp(21, 0)) { app.OnReleaseUp(); }
            if (gameInput.GetButtonUp(56, 0)) { app.OnReleaseDown(); }
        }

        /// <summary>
        /// The app updates only in the ON state, while open and close handling runs in every state.
        /// showRepLingerTimer is refreshed to 0.5 on each frame the phone is on.
        /// </summary>
        public void PhoneUpdate()
        {
            if (state == PhoneState.ON)
            {
                player.showRepLingerTimer = .5f;
                if (m_CurrentApp != null) { OSUpdate(); }
            }

            OpenCloseHandeling();
        }

        private void OSUpdate()
        {
            GetInput(m_CurrentApp);
            m_CurrentApp.OnAppUpdate();
            m_CurrentApp.OnAppLateUpdate();
        }

        /// <summary>
        /// While ON, holding the close button fills m_CloseTimer. The phone shuts once the timer
        /// reaches 1 and the player is not in a sequence, so a hold kept through a sequence closes
        /// the phone as soon as the sequence ends. While OFF, booting or shutting down, a new press
        /// of any of three buttons tries TurnOn, subject to the phone lock, m_PhoneAllowed and the
        /// current encounter. Notification and call states ignore this input.
        /// </summary>
        private void OpenCloseHandeling()
        {
            if (state == PhoneState.ON)
            {
                if (gameInput.GetButtonHeld(57, 0) && player.userInputEnabled)
                {
                    m_CloseTimer += Time.deltaTime / CloseHoldDuration;
                    if (m_CloseTimer >= 1f && !player.IsBusyWithSequence())
                    {
                        TurnOff(true);
                    }
                }
                else
                {
                    m_CloseTimer = 0f;
                }
            }
            else if (state == PhoneState.OFF || state == PhoneState.BOOTINGUP || state == PhoneState.SHUTTINGDOWN)
            {
                if (!player.phoneLocked && !player.IsBusyWithSequence())
                {
                    if (gameInput.GetButtonNew(21, 0) ||
                        gameInput.GetButtonNew(29, 0) ||
                        gameInput.GetButtonNew(57, 0))
                    {
                        if (m_PhoneAllowed)
                        {
                            if (WorldHandler.instance.currentEncounter == null ||
                                WorldHandler.instance.currentEncounter.allowPhone)
                            {
                                // TurnOn refuses BOOTINGUP and SHUTTINGDOWN, so the flip sound
                                // plays only when the phone really starts opening.
                                if (TurnOn())
                                {
                                    audioManager.PlaySfxGameplay(SfxCollectionID.MenuSfx,
                                        AudioClipID.ui_phoneFlipOpen);
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Only a change of m_PhoneAllowed does anything; calls repeating the current value are
        /// ignored. The hide branch is taken when disallowing. It is also taken when allowing while
        /// an encounter forbids the phone or the phone is locked, except during a call or while the
        /// graffiti app is on screen in the graffiti game. Otherwise the UI is restored according
        /// to the current state and queued notifications are shown again.
        /// </summary>
        public void AllowPhone(bool isAllowed, bool completelyTurnOff = false, bool turnOnWhenAllowed = false)
        {
            if (m_PhoneAllowed != isAllowed)
            {
                m_PhoneAllowed = isAllowed;
                // Computed on every change, so when allowing it describes the state at that
                // moment, not the state at the time the phone was disallowed.
                bool onBeforePhoneWasNotAllowed = state == PhoneState.ON || state == PhoneState.BOOTINGUP;
                // This is recorded from the current state when the phone is disallowed, and kept
                // when the phone is being allowed again.
                if (!isAllowed) { phoneOnBeforeNonallowed = onBeforePhoneWasNotAllowed; }
                if ((!isAllowed || (WorldHandler.instance.currentEncounter != null && !WorldHandler.instance.currentEncounter.allowPhone) || player.phoneLocked)
                    && state != PhoneState.IN_CALL 
                    && !(state == PhoneState.ON && m_CurrentApp.GetType() == typeof(AppGraffiti) && player.inGraffitiGame))
                {
                    if(onBeforePhoneWasNotAllowed)
                    {
                        // Force off
                        if (completelyTurnOff) { completelyTurnOff = TurnOff(); }
                        // Here completelyTurnOff holds TurnOff's result. TurnOff refuses a phone
                        // that is still BOOTINGUP, so that case falls through to just hiding both
                        // canvases while the state stays as it is.
                        if(!completelyTurnOff)
                        {
                            SetPhoneUIEnabled(false, false);
                        }
                    }
                    else if(state == PhoneState.BEING_CALLED || (state >= PhoneState.NOTIFICATION_OUTER && state <= PhoneState.NOTIFICATION_END))
                    {
                        // A ringing phone or a notification is only hidden; its coroutine keeps
                        // running.
                        SetPhoneUIEnabled(false, false);
                    }
                }
                else
                {
                    // Ringing and outer notifications live on the closed phone, so only the closed
                    // canvas is shown.
                    if (state == PhoneState.BEING_CALLED || state == PhoneState.NOTIFICATION_OUTER)
                    {
                        SetPhoneUIEnabled(true, false);
                    }
                    else
                    {
                        if (turnOnWhenAllowed && (phoneOnBeforeNonallowed || state == PhoneState.NOTIFICATION_INNER))
                        {
                            if((!onBeforePhoneWasNotAllowed || state != PhoneState.NOTIFICATION_INNER))
                            {
                                TurnOn();
                            }
                        }
                        if(onBeforePhoneWasNotAllowed || state == PhoneState.NOTIFICATION_INNER)
                        {
                            SetPhoneUIEnabled(true, true);
                        }

                        // From any state other than an inner notification, the head of the queue
                        // is shown again. PeekNotification itself refuses when nothing is queued
                        // or a call is active.
                        if(state != PhoneState.NOTIFICATION_INNER)
                        {
                            PeekNotification();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and does nothing while ON, BOOTINGUP or SHUTTINGDOWN, so a closing phone
        /// cannot be reopened until the turn-off sequence has set OFF. Otherwise the state becomes
        /// BOOTINGUP, the open canvas shows and the slide-up sequence restarts. Its callback later
        /// starts the OS sequence, which sets ON.
        /// </summary>
        public bool TurnOn()
        {
            bool turnedOn = false;
            if (state != PhoneState.ON && state != PhoneState.BOOTINGUP && state != PhoneState.SHUTTINGDOWN)
            {
                state = PhoneState.BOOTINGUP;
                turnedOn = true;
                SetPhoneUIEnabled(true, true);
                m_PhoneAnimation.Restart();
                m_CloseTimer = 0f;
            }
            return turnedOn;
        }

        /// <summary>
        /// Refuses OFF, SHUTTINGDOWN and BOOTINGUP, so the phone cannot be closed mid-boot. The
        /// current app is disabled at once, but the state becomes OFF and the canvases hide only
        /// when the turn-off sequence reaches its end callbacks. m_CurrentApp must be set or this
        /// throws.
        /// </summary>
        public bool TurnOff(bool playSound = false)
        {
            bool turnedOff = false;
            if (state != PhoneState.OFF && state != PhoneState.SHUTTINGDOWN && state != PhoneState.BOOTINGUP)
            {
                state = PhoneState.SHUTTINGDOWN;
                turnedOff = true;
                if (playSound) 
                { 
                    audioManager.PlaySfxGameplay(SfxCollectionID.MenuSfx, AudioClipID.ui_phoneFlipClose); 
                }
                m_PhoneTurnOffAnimation.Restart();
                if (state >= PhoneState.NOTIFICATION_OUTER && state <= PhoneState.NOTIFICATION_END) { PeekNotification(); }
                m_CurrentApp.OnAppDisable();
            }
            return turnedOff;
        }

        /// <summary>
        /// Showing picks exactly one canvas by openPhone and shows the gameplay screen only for the
        /// open phone. Hiding turns off both canvases but leaves dynamicGameplayScreen as it was.
        /// </summary>
        private void SetPhoneUIEnabled(bool enableUI, bool openPhone)
        {
            if(enableUI)
            {
                dynamicGameplayScreen.gameObject.SetActive(openPhone);
                openPhoneCanvas.SetActive(openPhone);
                closedPhoneCanvas.SetActive(!openPhone);
            }
            else
            {
                openPhoneCanvas.SetActive(enableUI);
                closedPhoneCanvas.SetActive(enableUI);
            }
        }

        /// <summary>
        /// Stores the coroutine so a ring can stop it. A second pop-up of the same kind replaces
        /// the stored handle without stopping the first.
        /// </summary>
        public void PopUp(bool mainScreen, bool skipBeginAndEnd = false)
        {
            if (!mainScreen)
            {
                outerNotificationCoroutine = StartCoroutine(NotificationOuter(skipBeginAndEnd));
            }
            else
            {
                mainNotificationCoroutine = StartCoroutine(NotificationMain(skipBeginAndEnd));
            }

            m_CloseTimer = 0f;
        }

        /// <summary>
        /// Waits until the player leaves any sequence and for running turn-on or turn-off sequences
        /// to finish, so the open-or-closed judgement sees a settled state. Opening AppCall pushes
        /// the current app onto the back stack, which HangupCall later returns to. The forced
        /// pickup time is timesToRing * 2 s, for example 10 s for five rings.
        /// </summary>
        public IEnumerator RingPhone(Player player, int characterNameIDOfCaller, int timesToRing = 5)
        {
            yield return new WaitUntil(() => player.sequenceState == SequenceState.NONE);
            m_CloseTimer = 0f;
            float timer = 0f;
            float rumbleUpto = timer + phoneRingDuration;
            float forcePickupAfterSeconds = timesToRing * (phoneRingDuration + phoneRingInterval);
            externalForcedPickup = false;
            if (m_PhoneTurnOffAnimation.IsPlaying()) { yield return m_PhoneTurnOffAnimation.WaitForCompletion(); }
            if (m_PhoneAnimation.IsPlaying()) { yield return m_PhoneAnimation.WaitForCompletion(); }
            phoneOpenBeforeCall = state == PhoneState.ON || state == PhoneState.BOOTINGUP;
            
            //Preset phone
            state = PhoneState.BEING_CALLED;
            // BEING_CALLED is set before the pause wait, so notifications are refused while the
            // caller is set up.
            AppCall callingApp = (AppCall)OpenApp(typeof(AppCall));
            string callerName = callingApp.SetNPCCalling(characterNameIDOfCaller);
            callingApp.ShowPickupScreen(characterNameIDOfCaller);

            //Sequence interrupt stuff
            Core coreInstance = Core.Instance;
            // Holds only while the phone is disallowed and the core is paused at the same time;
            // the end of either resumes the call. The phone may have been turned on meanwhile, so
            // the open flag is widened and BEING_CALLED is set again.
            yield return new WaitWhile(() => !m_PhoneAllowed && coreInstance.IsCorePaused);
            phoneOpenBeforeCall = phoneOpenBeforeCall || state == PhoneState.ON || state == PhoneState.BOOTINGUP;
            state = PhoneState.BEING_CALLED;
            //

            if (phoneOpenBeforeCall)
            {
                yield return RingOpenPhone(coreInstance, callingApp, timesToRing, timer, rumbleUpto, forcePickupAfterSeconds);
            }
            else
            {
                yield return RingClosedPhone(coreInstance, callingApp, callerName, timesToRing, timer, rumbleUpto, forcePickupAfterSeconds);
            }
        }

        /// <summary>
        /// Rings the phone that is already open. The main notification coroutine is stopped, then
        /// the open transform shakes for phoneRingDuration, rests for phoneRingInterval and rings
        /// again: shake from 0 to 1 s, rest from 1 to 2 s, and a new window opens on the first
        /// frame past 2 s. With timesToRing of 0 the loop is skipped and the call starts at once.
        /// Pickup needs the phone allowed plus a new press of the button sent to OnPressRight, the
        /// forced timeout or an external pickup.
        /// </summary>
        private IEnumerator RingOpenPhone(Core coreInstance, AppCall callingApp, float timesToRing, float timer, float rumbleUpto, float forcePickupAfterSeconds)
        {
            yield return m_PhoneAnimation.WaitForCompletion();

            if (mainNotificationCoroutine != null)
            {
                StopCoroutine(mainNotificationCoroutine);
            }
            
            SetPhoneUIEnabled(true, phoneOpenBeforeCall);

            //Prep ringing
            Vector3 originalOpenPosition = m_PhoneOpenTransform.localPosition;
            bool pickedUp = false;

            //Ring FIRST
            audioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_RingTone);
            while (!pickedUp && timesToRing != 0)
            {
                if (timer < rumbleUpto)
                {
                    m_PhoneOpenTransform.localPosition = originalOpenPosition + new Vector3(UnityEngine.Random.Range(-phoneRingIntensity, phoneRingIntensity), UnityEngine.Random.Range(-phoneRingIntensity, phoneRingIntensity), 0f);
                } 
                else if(timer >= rumbleUpto + phoneRingInterval)
                {
                    rumbleUpto = timer + phoneRingDuration;
                    if (m_PhoneAllowed)
                    {
                        audioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_RingTone);
                    }
                }
                timer += Core.dt;
                m_CloseTimer = 0f;
                yield return new WaitWhile(() => coreInstance.IsCorePaused); //phone sequence interrupt stuff
                pickedUp = m_PhoneAllowed && (timer > forcePickupAfterSeconds || gameInput.GetButtonNew(29, 0) || externalForcedPickup);
            }

            //Start call
            SequenceHandler.instance.SetPreEnteringSequence();
            // The state stays BEING_CALLED until the pickup screen has finished hiding, so
            // HandlePhoneCalling still reports ringing during that animation.
            yield return callingApp.HidePickupScreen();
            state = PhoneState.IN_CALL;
            m_CloseTimer = 0f;
        }

        /// <summary>
        /// Rings the closed phone as a caller notification. Any outer notification coroutine is
        /// stopped, the caller notification takes the place of the displayed one, and the ring
        /// sequence lifts the closed phone. Pickup accepts a new press of any of three buttons as
        /// well as the timeout or an external pickup.
        /// </summary>
        private IEnumerator RingClosedPhone(Core coreInstance, AppCall callingApp, string callerName, float timesToRing, float timer, float rumbleUpto, float forcePickupAfterSeconds)
        {
            bool pickedUp = false;
           
            if (outerNotificationCoroutine != null)
            {
                StopCoroutine(outerNotificationCoroutine);
            }

            if (timesToRing != 0)
            {
                m_NotificationSwiperOuter.anchoredPosition = originalSwiperPosition;
                SetPhoneUIEnabled(true, phoneOpenBeforeCall);

                //Disable old notification & peek new one
                if (activeNotifications.Count != 0) { activeNotifications.Peek().notification.HideNotification(false); }
                // The head notification is only hidden, not dequeued, so it stays queued behind
                // the call.
                callingApp.Notification.ShowNotification(this, callerName, false, false, true);

                m_PhoneRingAnimation.Restart();
                yield return m_PhoneRingAnimation.WaitForCompletion();

                //Prep ringing
                Vector3 originalPosition = m_PhoneClosedTransform.localPosition;

                //Ring
                audioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_RingTone);
                while (!pickedUp)
                {
                    yield return new WaitWhile(() => !m_PhoneAllowed && coreInstance.IsCorePaused); //phone sequence interrupt stuff
                    if (timer < rumbleUpto)
                    {
                        m_PhoneClosedTransform.localPosition = originalPosition + new Vector3(UnityEngine.Random.Range(-phoneRingIntensity, phoneRingIntensity), UnityEngine.Random.Range(-phoneRingIntensity, phoneRingIntensity), 0f);
                    }
                    else if (timer >= rumbleUpto + phoneRingInterval)
                    {
                        rumbleUpto = timer + phoneRingDuration;
                        if (m_PhoneAllowed)
                        {
                            audioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_RingTone);
                        }
                    }
                    timer += Core.dt;
                    m_CloseTimer = 0f;

                    pickedUp = m_PhoneAllowed && (timer > forcePickupAfterSeconds || externalForcedPickup ||
                        gameInput.GetButtonNew(21, 0) ||
                        gameInput.GetButtonNew(57, 0) ||
                        gameInput.GetButtonNew(29, 0));
                }
            }
            
            //Start call
            SequenceHandler.instance.SetPreEnteringSequence();
            // && binds tighter than ||, so this reads as (not on and at least one ring) or still
            // BEING_CALLED. The swiper then slides to the mirror of its x, for example from 200 to
            // -200, before the phone turns on.
            if (state != PhoneState.ON && state != PhoneState.BOOTINGUP && timesToRing != 0 || state == PhoneState.BEING_CALLED)
            {
                float xpos = m_NotificationSwiperOuter.anchoredPosition.x;
                Tween pickupTween = m_NotificationSwiperOuter.DOAnchorPosX(-xpos, 0.5f).SetEase(Ease.OutExpo);
                yield return pickupTween.WaitForCompletion();
                TurnOn();
                yield return callingApp.HidePickupScreen();
            }
            if (state != PhoneState.ON && state != PhoneState.BOOTINGUP)
            {
                TurnOn();
            }
            // IN_CALL is set only after the slide-up finishes, and the caller notification is
            // removed last.
            yield return m_PhoneAnimation.WaitForCompletion();
            state = PhoneState.IN_CALL;
            callingApp.Notification.HideNotification(false);
            m_CloseTimer = 0f;
        }

        /// <summary>
        /// Returns through the back stack to the app that was open before AppCall. The phone turns
        /// off only when it was closed before the call and leavePhoneOpen is false. Otherwise the
        /// state is ON, so PeekNotification shows queued notifications on the main screen.
        /// </summary>
        public void HangupCall(bool leavePhoneOpen)
        {
            state = PhoneState.ON;
            SetPhoneUIEnabled(true, true);
            CloseCurrentApp();
            if (!leavePhoneOpen && !phoneOpenBeforeCall)
            {
                TurnOff();
            }
            else
            {
                PeekNotification();
            }
        }
        /// <summary>
        /// Returns true while ringing or in a call. During ringing it also requests pickup, which
        /// the ring loop honours on its next check once the phone is allowed.
        /// </summary>
        public bool HandlePhoneCalling()
        {
            if (state == PhoneState.BEING_CALLED)
            {
                externalForcedPickup = true;
                return true;
            }
            else
            {
                return state == PhoneState.IN_CALL;
            }
        }

        private void EnableOS()
        {
            m_OSSequence.Restart();
        }

        /// <summary>
        /// Reached only through the turn-off sequence's end callback, and it is what finally sets
        /// OFF.
        /// </summary>
        private void DisableOS()
        {
            m_Screen.gameObject.SetActive(false);
            m_NotificationMainScreen.gameObject.SetActive(false);
            state = PhoneState.OFF;
        }

        /// <summary>
        /// Accepts only App subclasses and returns null otherwise. Opening the type that is already
        /// current changes nothing and pushes nothing. Any other type pushes the current app,
        /// disables it and enables the new one by class name, throwing if no app object carries
        /// that name. With no current app, as in PhoneInit, it just enables the new one.
        /// </summary>
        public App OpenApp(Type appToOpenType)
        {
            App isCurrentApp = null;
            if (appToOpenType.IsSubclassOf(typeof(App)))
            {
                if (m_CurrentApp == null) //in case of no app open
                {
                    EnableApp(appToOpenType.Name);
                }
                else
                {
                    if (m_CurrentApp.GetType() != appToOpenType)
                    {
                        m_PreviousApps.Push(m_CurrentApp);
                        DisableApp(m_CurrentApp.name);
                        EnableApp(appToOpenType.Name);
                    }
                }

                isCurrentApp = m_CurrentApp;
            }

            return isCurrentApp;
        }

        /// <summary>
        /// Looks apps up by class name, so the cast fails if an object named after T holds a
        /// different App type.
        /// </summary>
        public T GetAppInstance<T>() where T : App
        {
            return (T)AppInstances[typeof(T).Name];
        }

        /// <summary>
        /// On an empty stack, such as the home screen after ReturnToHome, back does nothing and
        /// plays no sound.
        /// </summary>
        public void CloseCurrentApp()
        {
            if (m_PreviousApps.Count == 0) { return; }
            DisableApp(m_CurrentApp.name);
            EnableApp(m_PreviousApps.Pop().name);
            audioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_Back);
        }

        /// <summary>
        /// OpenApp pushes the app being left, and the Clear then discards it along with all other
        /// history, so back from home has nowhere to go.
        /// </summary>
        public void ReturnToHome()
        {
            OpenApp(typeof(AppHomeScreen));
            m_PreviousApps.Clear();
        }

        /// <summary>
        /// Sets m_CurrentApp before activation so OnAppEnable runs with the app already current.
        /// DisableApp reverses the order and calls OnAppDisable before deactivation.
        /// </summary>
        private void EnableApp(string app)
        {
            m_CurrentApp = AppInstances[app];
            m_CurrentApp.gameObject.SetActive(true);
            m_CurrentApp.OnAppEnable();
        }
        private void DisableApp(string app)
        {
            AppInstances[app].OnAppDisable();
            AppInstances[app].gameObject.SetActive(false);
        }

        /// <summary>
        /// When the phone is used, the open transform takes the cutscene pose and the open canvas
        /// shows; otherwise both canvases hide. Either way the gameplay screen ends up hidden,
        /// overriding what SetPhoneUIEnabled turned on.
        /// </summary>
        public void SetAllCamerasForSequenceEnter(bool usePhone)
        {
            if (usePhone)
            {
                SetPhoneTransformState(m_PhoneOpenTransform, m_CutsceneOpenState);
            }
            SetPhoneUIEnabled(usePhone, usePhone);
            player.phone.dynamicGameplayScreen.gameObject.SetActive(false);
        }

        /// <summary>
        /// Restores the normal open pose only when IsOn, that is fully ON, and shows the gameplay
        /// screen to match. The canvases are left as they were.
        /// </summary>
        public void SetAllCamerasForSequenceExit()
        {
            bool phoneOn = player.phone.IsOn;
            if (phoneOn)
            {
                SetPhoneTransformState(m_PhoneOpenTransform, m_OpenState);
            }
            player.phone.dynamicGameplayScreen.gameObject.SetActive(phoneOn);
        }

        /// <summary>
        /// The slide-up lasts 0.3 * 0.75 = 0.225 s and EnableOS is inserted at 0.2 * 0.75 = 0.15 s,
        /// so the screen starts booting before the phone stops moving.
        /// </summary>
        private void InitTurnOnAnimation()
        {
            float mul = 0.75f;
            m_PhoneAnimation = DOTween.Sequence();
            m_PhoneAnimation.SetUpdate(UpdateType.Manual);
            m_PhoneAnimation.SetAutoKill(false);
            m_PhoneAnimation.Pause();

            //Phone state transition
            m_PhoneAnimation.Append(m_PhoneOpenTransform.DOAnchorPos(m_OpenState.Position, 0.3f * mul).SetEase(Ease.OutExpo));

            m_PhoneAnimation.InsertCallback(ScreenOnDelay * mul, () =>
            {
                EnableOS();
            });
        }

        /// <summary>
        /// Join on the empty sequence starts the 0.5 s slide down at time 0. The two callbacks are
        /// appended after it, so when the slide ends DisableOS sets OFF and then both canvases
        /// hide.
        /// </summary>
        private void InitTurnOffAnimation()
        {
            m_PhoneTurnOffAnimation = DOTween.Sequence();
            m_PhoneTurnOffAnimation.SetUpdate(UpdateType.Manual);
            m_PhoneTurnOffAnimation.SetAutoKill(false);
            m_PhoneTurnOffAnimation.Pause();

            m_PhoneTurnOffAnimation.Join(m_PhoneOpenTransform.DOAnchorPos(m_ClosedState.Position, 0.5f).SetEase(Ease.OutExpo));
            m_PhoneTurnOffAnimation.AppendCallback(() =>
            {
                DisableOS();
            });
            m_PhoneTurnOffAnimation.AppendCallback(() =>
            {
                SetPhoneUIEnabled(false, false);
            });
        }

        /// <summary>
        /// Outer notification on the closed phone. After any turn-off finishes, the closed phone
        /// pops up (0.35 s delay plus 0.35 s), rings and shakes for 0.5 s. A new press of the open
        /// button ends the shake, and with no yield in between, the next loop's first check runs in
        /// that same frame. It then waits 0.5 s, hands over to a second queued notification if
        /// there is one, and otherwise waits up to 2 s more before sliding the phone down, removing
        /// the notification and showing the next.
        /// </summary>
        private IEnumerator NotificationOuter(bool skipBeginAndEnd = false)
        {
            if (m_PhoneTurnOffAnimation.IsPlaying()) { yield return m_PhoneTurnOffAnimation.WaitForCompletion(); }
            m_NotificationSwiperOuter.anchoredPosition = originalSwiperPosition;
            SetPhoneUIEnabled(true, false);
            if (!skipBeginAndEnd)
            {
                Tween a = m_PhoneClosedTransform.DOAnchorPos(m_PopState.Position, 0.35f).SetEase(Ease.OutExpo).SetDelay(0.35f);
                yield return a.WaitForCompletion();
            }

            audioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_RingTone);

            float timer = 0f;
            Vector3 originalPosition = m_PhoneClosedTransform.localPosition;
            while (timer < phoneNotificationDuration && !gameInput.GetButtonNew(29, 0))
            {
                m_PhoneClosedTransform.localPosition = originalPosition + new Vector3(UnityEngine.Random.Range(-phoneNotificationIntensity, phoneNotificationIntensity),
                    UnityEngine.Random.Range(-phoneNotificationIntensity, phoneNotificationIntensity), 0f);
                timer += Core.dt;
                yield return null;
            }
            timer = 0f;
            while (timer < phoneNotificationEndWait)
            {
                if (gameInput.GetButtonNew(29, 0))
                {
                    yield return OpenNotification();
                    yield break;
                }
                yield return null;
                timer += Core.dt;
            }

            // PeekNextNotification pops this notification and shows the next one, so this
            // coroutine ends without sliding the phone down.
            if (PeekNextNotification()) { yield break; }
            timer = 0;
            while (timer < 2f)
            {
                if (gameInput.GetButtonNew(29, 0))
                {
                    yield return OpenNotification();
                    yield break;
                }
                yield return null;
                timer += Core.dt;
            }

            Tween b = m_PhoneClosedTransform.DOAnchorPos(m_ClosedState.Position, 0.5f).SetEase(Ease.OutExpo);
            yield return b.WaitForCompletion();
            SetPhoneUIEnabled(false, false);
            PopNotification();
            PeekNotification();
        }

        /// <summary>
        /// Slides the swiper to its mirrored x, then opens the head notification's app.
        /// NotificationInfo is a struct, so the local copy survives PopNotification, which here
        /// moves NOTIFICATION_OUTER to OFF. appAlreadyOpen is judged before OpenApp switches apps,
        /// and OpenContent waits until the OS sequence has set ON.
        /// </summary>
        private IEnumerator OpenNotification()
        {
            //Right up to the open anim
            float xpos = m_NotificationSwiperOuter.anchoredPosition.x;
            Tween open = m_NotificationSwiperOuter.DOAnchorPosX(-xpos, 0.5f).SetEase(Ease.OutExpo);
            yield return open.WaitForCompletion();

            NotificationInfo notification = activeNotifications.Peek();
            bool appAlreadyOpen = m_CurrentApp.GetType() == notification.notification.GetAppType();
            OpenApp(notification.notification.GetAppType());
            PopNotification();
            TurnOn();
            yield return new WaitUntil(() => state == PhoneState.ON);
            m_CurrentApp.OpenContent(notification.unlockable, appAlreadyOpen);
            PeekNotification();
        }

        /// <summary>
        /// Main-screen notification on the open phone. After any turn-on finishes, the notification
        /// screen rises from the hidden position to the shown height, rings, and the open phone
        /// shakes for 0.5 s. A new press of the button sent to OnPressLeft cancels it, and the open
        /// button opens the notification's app with its content. When a second notification is
        /// queued it takes over. Otherwise the screen drops back after a 0.5 s delay and the head
        /// is removed.
        /// </summary>
        private IEnumerator NotificationMain(bool skipBeginAndEnd = false)
        {
            if (m_PhoneAnimation.IsPlaying()) { yield return m_PhoneAnimation.WaitForCompletion(); }
            m_NotificationSwiperMain.anchoredPosition = new Vector2(originalMainSwiperPosition.x, m_NotificationSwiperMain.anchoredPosition.y);
            m_NotificationMainScreen.gameObject.SetActive(true);
            SetPhoneUIEnabled(true, true);

            if (!skipBeginAndEnd)
            {
                m_NotificationMainScreen.anchoredPosition = m_NotifyMainPopupState.PhoneAngle;
                Tween a = m_NotificationMainScreen.DOAnchorPosY(m_NotifyMainPopupState.Position.y, 0.35f).SetEase(Ease.OutExpo);
                yield return a.WaitForCompletion();
            }

            audioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_RingTone);
            if (activeNotifications.Count > 0)
            {
                NotificationInfo notification = activeNotifications.Peek();
                if (m_CurrentApp != null && m_CurrentApp.GetType() == notification.notification.GetAppType())
                {
                    m_CurrentApp.OnAppRefresh();
                }

                bool canceledNotification = false;
                float timer = 0f;
                Vector3 originalPosition = m_PhoneOpenTransform.anchoredPosition;
                while (timer < phoneNotificationDuration && !gameInput.GetButtonNew(29, 0) && !canceledNotification)
                {
                    m_PhoneOpenTransform.anchoredPosition = originalPosition + new Vector3(UnityEngine.Random.Range(-phoneNotificationIntensity, phoneNotificationIntensity),
                        UnityEngine.Random.Range(-phoneNotificationIntensity, phoneNotificationIntensity), 0f);
                    timer += Core.dt;
                    yield return null;
                    canceledNotification = canceledNotification || gameInput.GetButtonNew(57, 0);
                }

                timer = 0f;
                while (timer < phoneNotificationEndWait)
                {
                    if (canceledNotification) { break; }
                    if (gameInput.GetButtonNew(29, 0))
                    {
                        float xpos = m_NotificationSwiperMain.anchoredPosition.x;
                        Tween open = m_NotificationSwiperMain.DOAnchorPosX(-xpos, 0.5f).SetEase(Ease.OutExpo);
                        yield return open.WaitForCompletion();

                        App currentlyOpenApp = m_CurrentApp;
                        OpenApp(notification.notification.GetAppType());
                        // OpenApp leaves m_CurrentApp unchanged when the type is already current,
                        // so comparing instances tells whether the app was open before.
                        bool appAlreadyOpen = m_CurrentApp == currentlyOpenApp;
                        m_CurrentApp.OpenContent(notification.unlockable, appAlreadyOpen);
                        break;
                    }
                    yield return null;
                    timer += Core.dt;
                    canceledNotification = gameInput.GetButtonNew(57, 0);
                }
            }

            if (PeekNextNotification()) { yield break; }
            Tween b = m_NotificationMainScreen.transform.DOLocalMoveY(m_NotifyMainPopupState.PhoneAngle.y, 0.35f).SetEase(Ease.OutExpo).SetDelay(0.5f);
            yield return b.WaitForCompletion();

            m_NotificationMainScreen.gameObject.SetActive(false);
            PopNotification();
            PeekNotification();
        }

        /// <summary>
        /// Lifts the closed phone to the ring pose over 0.35 s after a 0.35 s delay;
        /// RingClosedPhone restarts this sequence and waits for it.
        /// </summary>
        private void InitRingAnimation()
        {
            m_PhoneRingAnimation = DOTween.Sequence();
            m_PhoneRingAnimation.SetUpdate(UpdateType.Manual);
            m_PhoneRingAnimation.SetAutoKill(false);
            m_PhoneRingAnimation.Pause();

            //Phone state transition
            m_PhoneRingAnimation.Append(m_PhoneClosedTransform.DOAnchorPos(m_RingState.Position, 0.35f).SetEase(Ease.OutExpo).SetDelay(0.35f));
        }

        /// <summary>
        /// Boot sequence started by EnableOS. The callbacks at its start set BOOTINGUP, show the
        /// screen, enable the current app and set ON, so the phone counts as ON while the screen is
        /// still expanding. The screen then grows from a thin line, scale (0, 0.025), to phoneScale
        /// while the white overlay fades out; the Y growth waits 0.35 s.
        /// </summary>
        private void InitEnableOSSequence()
        {
            m_OSSequence = DOTween.Sequence();
            m_OSSequence.SetUpdate(UpdateType.Manual);
            m_OSSequence.SetAutoKill(false);
            m_OSSequence.Pause();

            //Enable the OS
            m_OSSequence.AppendCallback(() =>
            {
                state = PhoneState.BOOTINGUP;
            });
            m_OSSequence.AppendCallback(() =>
            {
                m_Screen.gameObject.SetActive(true);
            });
            m_OSSequence.AppendCallback(() =>
            {
                m_CurrentApp.OnAppEnable();
            });
            m_OSSequence.AppendCallback(() =>
            {
                state = PhoneState.ON;
            });
        
            //screen pixel expand sequence anim
            m_OSSequence.AppendCallback(() =>
            {
                ScreenOverlay.color = Color.white;
            });
            m_OSSequence.AppendCallback(() =>
            {
                m_Screen.localScale = new Vector3(0, 0.025f, 1);
            });
            m_OSSequence.Append(m_Screen.DOScaleX(phoneScale, 0.5f)).SetEase(Ease.InExpo);
            m_OSSequence.Join(m_Screen.DOScaleY(phoneScale, 0.5f).SetDelay(0.35f)).SetEase(Ease.OutExpo);
            m_OSSequence.Join(ScreenOverlay.DOFade(0, 0.35f).SetEase(Ease.Linear));
        }

        /// <summary>
        /// Apps without a Notification are ignored. In an empty queue the entry is shown at once;
        /// otherwise it waits behind the head, and a duplicate of any queued entry is dropped.
        /// </summary>
        public void PushNotification(App app, string topBarText, AUnlockable unlockable)
        {
            Notification notification = app.Notification;
            if (notification != null)
            {
                NotificationInfo notificationInfo = new NotificationInfo();
                notificationInfo.notification = notification;
                notificationInfo.topBarText = topBarText;
                notificationInfo.unlockable = unlockable;
                if (activeNotifications.Count == 0)
                {
                    activeNotifications.Enqueue(notificationInfo);
                    PeekNotification();
                }   
                else
                {
                    bool isAlreadyInQueue = false;
                    foreach (NotificationInfo queuedNotification in activeNotifications)
                    {
                        isAlreadyInQueue = isAlreadyInQueue || queuedNotification.notification == notification && queuedNotification.topBarText.Equals(topBarText);
                    }
                    if (!isAlreadyInQueue)
                    {
                        activeNotifications.Enqueue(notificationInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing on an empty queue. Hides the head where it was shown and returns the state
        /// to what came before the notification: INNER becomes ON and OUTER becomes OFF, while
        /// other states stay.
        /// </summary>
        private void PopNotification()
        {
            if (activeNotifications.Count == 0) { return; }
            activeNotifications.Dequeue().notification.HideNotification(showOnMainScreen);
            if (state == PhoneState.NOTIFICATION_INNER)
            {
                state = PhoneState.ON;
            }
            else if (state == PhoneState.NOTIFICATION_OUTER)
            {
                state = PhoneState.OFF;
            }
        }

        /// <summary>
        /// Shows the head without dequeuing it, returning false if CheckNotificationAllowed
        /// refuses. ON or BOOTINGUP selects the main screen and NOTIFICATION_INNER (OUTER + 1); any
        /// other allowed state selects the closed phone and NOTIFICATION_OUTER (OUTER + 0). Because
        /// INNER itself maps to OUTER, callers pop first so the state is back to ON before peeking.
        /// wasInTop tells the notification whether its screen was already visible.
        /// </summary>
        public bool PeekNotification()
        {
            bool isNotificationShown = false;
            if (CheckNotificationAllowed())
            {
                isNotificationShown = true;
                showOnMainScreen = state == PhoneState.ON || state == PhoneState.BOOTINGUP;
                state = (PhoneState)(PhoneState.NOTIFICATION_OUTER + Convert.ToInt32(showOnMainScreen));
                NotificationInfo notificationInfo = activeNotifications.Peek();
                Notification notification = notificationInfo.notification;
                bool wasInTop = false;
                if (showOnMainScreen)
                {
                    wasInTop = m_NotificationMainScreen.gameObject.activeInHierarchy;
                    notification.ShowNotification(this, notificationInfo.topBarText, showOnMainScreen, wasInTop);
                    m_NotificationMainScreen.gameObject.SetActive(true);
                }
                else
                {
                    wasInTop = closedPhoneCanvas.activeInHierarchy;
                    SetPhoneUIEnabled(true, false);
                    notification.ShowNotification(this, notificationInfo.topBarText, showOnMainScreen, wasInTop);
                }
            }
            else
            {
                isNotificationShown = false;
            }

            return isNotificationShown;
        }

        /// <summary>
        /// Needs at least two queued so one remains after the pop. The pop-then-peek order keeps an
        /// inner notification on the main screen.
        /// </summary>
        public bool PeekNextNotification()
        {
            bool switchedNotif = false;
            if (CheckNotificationAllowed() && activeNotifications.Count >= 2)
            {
                PopNotification();
                PeekNotification();
                switchedNotif = true;
            }
            return switchedNotif;
        }

        /// <summary>
        /// Refuses during a player sequence, with nothing queued, while ringing or in a call, or
        /// when the phone is not allowed.
        /// </summary>
        public bool CheckNotificationAllowed()
        {
            bool allowed = true;
            if (player.IsBusyWithSequence() || activeNotifications.Count == 0 || state == PhoneState.BEING_CALLED || state == PhoneState.IN_CALL || !m_PhoneAllowed)
            {
                allowed = false;
            }
            return allowed;
        }

        internal void RefreshCurrentApp()
        {
            if(m_CurrentApp != null)
            {
                m_CurrentApp.OnAppRefresh();
            }
        }

        /// <summary>
        /// Counts BOOTINGUP as open, unlike IsOn, and throws if no app is current.
        /// </summary>
        internal bool IsCurrentAppAndOpen(Type appType)
        {
            bool isCurrentApp = m_CurrentApp.GetType() == appType;
            bool isOpen = state == PhoneState.ON || state == PhoneState.BOOTINGUP;
            return isCurrentApp && isOpen;
        }

        /// <summary>
        /// PhoneAngle is applied as Euler degrees to the world rotation, and Position as the
        /// anchored position.
        /// </summary>
        private void SetPhoneTransformState(RectTransform transformToSet, PhoneTransformState stateToSet)
        {
            transformToSet.rotation = Quaternion.Euler(stateToSet.PhoneAngle);
            transformToSet.anchoredPosition = stateToSet.Position;
        }
    }
}
