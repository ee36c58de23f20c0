/*
 * Base component for phone apps. Awake finds the Content rect and, if the same object carries a
 * Notification, ties it to this app. Init stores the phone and audio manager, turns input handling
 * on and calls OnAppInit, and Terminate drops the phone before calling OnAppTerminate. The
 * lifecycle, refresh, open-content and directional press, hold and release methods are empty
 * virtuals for subclasses, except OnAppEnable, which replays the header label's text effect, and
 * OnReleaseLeft, which closes the current app. PushNotification sends a notification through the
 * stored phone with this app as its source.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Reptile.Phone
{
    [RequireComponent(typeof(Canvas))]
    public class App : MonoBehaviour
    {
        public virtual void Awake()
        {
            // Content stays null if there is no child named Content or that child has no
            // RectTransform, because the as cast yields null instead of throwing.
            this.Content = (base.transform.Find("Content") as RectTransform);
            this.m_Notification = base.GetComponent<Notification>();
            // Unity's bool conversion is false for a missing or destroyed component, so apps
            // without a Notification skip this.
            if (this.m_Notification)
            {
                this.m_Notification.InitNotification(this);
            }
        }

        public void Init(Phone phone, AudioManager audioManager)
        {
            this.MyPhone = phone;
            this.HandleInput = true;
            this.m_AudioManager = audioManager;
            if (this.m_Notification != null)
            {
                // The Notification was fetched from this same GameObject, so this deactivates the
                // whole app object, not only a notification part.
                this.m_Notification.gameObject.SetActive(false);
            }
            this.OnAppInit();
        }

        public void Terminate()
        {
            // MyPhone is cleared before OnAppTerminate runs, so overrides of that hook cannot
            // reach the phone.
            this.MyPhone = null;
            this.OnAppTerminate();
        }

        protected virtual void OnAppInit()
        {
        }

        protected virtual void OnAppTerminate()
        {
        }

        public virtual void OnAppEnable()
        {
            // An app opened while the screen is off (the phone starting, a call, a notification's app)
            // is enabled again when the screen turns on; its header's effect plays then.
            if (this.m_HeaderLabel != null && this.m_HeaderLabel.gameObject.activeInHierarchy)
            {
                this.m_HeaderLabel.PlayGenerateAnimation(0.15f, 0.1f, "abcdefghijklmnopqurstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!@#$%^&*()-=_+[]{}|;:,./<>?;\'");
            }
        }

        public virtual void OnAppUpdate()
        {
        }

        public virtual void OnAppLateUpdate()
        {
        }

        public virtual void OnAppDisable()
        {
        }

        public virtual void OnAppRefresh()
        {
        }

        public virtual void OnPressLeft()
        {
        }

        public virtual void OnPressRight()
        {
        }

        public virtual void OnPressUp()
        {
        }

        public virtual void OnPressDown()
        {
        }

        public virtual void OnHoldLeft()
        {
        }

        public virtual void OnHoldRight()
        {
        }

        public virtual void OnHoldUp()
        {
        }

        public virtual void OnHoldDown()
        {
        }

        public virtual void OnReleaseLeft()
        {
            // This is the default back action. MyPhone is set only between Init and Terminate, and
            // outside that span this call throws.
            this.MyPhone.CloseCurrentApp();
        }

        public virtual void OnReleaseRight()
        {
        }

        public virtual void OnReleaseUp()
        {
        }

        public virtual void OnReleaseDown()
        {
        }

        public virtual void OpenContent(AUnlockable unlockable, bool appAlreadyOpen)
        {
        }

        public void PushNotification(string topBarText, AUnlockable unlockable)
        {
            this.MyPhone.PushNotification(this, topBarText, unlockable);
        }

        protected Phone MyPhone { get; private set; }

        protected AudioManager m_AudioManager;

        [SerializeField]
        private HackerText m_HeaderLabel;

        [SerializeField]
        protected AUnlockable[] m_Unlockables;

        protected Notification m_Notification;

        public RectTransform Content { get; private set; }

        public bool HandleInput { get; protected set; }

        public AUnlockable[] Unlockables
        {
            get
            {
                return this.m_Unlockables;
            }
        }

        public Notification Notification
        {
            get
            {
                return this.m_Notification;
            }
        }
    }
}
