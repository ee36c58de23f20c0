using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile.Phone
{
    /// <summary>
    /// The phone's first screen: the map and the app icons in a column. Up and Down pick an app,
    /// releasing Right opens it. It is the root of the app history, so Left does not leave it.
    /// </summary>
    public class AppHomeScreen : App
    {
        [SerializeField] private HomeScreenApp[] m_Apps;
        [SerializeField] private Image[] m_AppIcons;
        [SerializeField] private RectTransform m_Selector;
        [SerializeField] private TextMeshProUGUI m_AppNameLabel;
        [SerializeField] private RawImage m_Map;

        private Type[] m_AppTypes;
        private int m_SelectedApp;

        /// <summary>
        /// Runs after every other app is registered: each icon's AppName names the app's object,
        /// which is named after its class.
        /// </summary>
        protected override void OnAppInit()
        {
            m_AppTypes = new Type[m_Apps.Length];
            for (int i = 0; i < m_Apps.Length; i++)
            {
                m_AppTypes[i] = MyPhone.AppInstances[m_Apps[i].AppName].GetType();
                m_AppIcons[i].sprite = m_Apps[i].DisplayIcon;
            }
            SelectApp(0);
        }

        /// <summary>
        /// While the home screen shows, the map camera renders the map into the texture shown here.
        /// The phone starts, showing this screen, before the stage's map is there.
        /// </summary>
        public override void OnAppEnable()
        {
            base.OnAppEnable();
            Mapcontroller map = Mapcontroller.Instance;
            if (map != null)
            {
                m_Map.texture = map.Camera.targetTexture;
                map.EnableMapCamera();
            }
        }

        public override void OnAppDisable()
        {
            if (Mapcontroller.Instance != null)
            {
                Mapcontroller.Instance.DisableMapCamera();
            }
        }

        public override void OnPressUp()
        {
            SelectApp((m_SelectedApp + m_Apps.Length - 1) % m_Apps.Length);
            m_AudioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_Select);
        }

        public override void OnPressDown()
        {
            SelectApp((m_SelectedApp + 1) % m_Apps.Length);
            m_AudioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_Select);
        }

        public override void OnReleaseRight()
        {
            MyPhone.OpenApp(m_AppTypes[m_SelectedApp]);
            m_AudioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_Confirm);
        }

        private void SelectApp(int index)
        {
            m_SelectedApp = index;
            m_Selector.anchoredPosition = m_AppIcons[index].rectTransform.anchoredPosition;
            m_AppNameLabel.text = m_Apps[index].DisplayName;
        }
    }
}
