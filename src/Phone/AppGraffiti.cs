/*
 * Lists the player's unlocked graffiti entries in a scroll view sorted by size and then artist,
 * with an info panel for the selected entry. RefreshList rebuilds GraffitiArt from save data
 * whenever the app is enabled or refreshed. The scroll view's content index is used to look
 * entries up in that list, so the two must stay in step. While the panel is open, up, down and
 * right are ignored and left closes the panel instead of the app. Holding up or down repeats moves
 * through one shared timer.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile.Phone
{
    public class AppGraffiti : App
    {

        /// <summary>
        /// Unlocked entries in display order, indexed by the scroll view's content index.
        /// </summary>
        public List<GraffitiAppEntry> GraffitiArt { get; private set; }

        private bool m_InfoOpen = false;

        [SerializeField] private GraffitiScrollView m_ScrollView;
        [SerializeField] private GraffitiInfoPanel m_InfoPanel;

        /// <summary>
        /// After a press the first repeat waits the initial plus the continuous interval, and later
        /// repeats come every continuous interval.
        /// </summary>
        private const float initialScrollInterval = 0.4f, 
            continuousScrollInterval = 0.1f;


        private float continuousScrollTimer = 0f;

        protected override void OnAppInit()
        {
            m_ScrollView.InitalizeScrollView();
            // Starts with the info panel hidden and the buttons undimmed.
            CloseInfo();
        }

        public override void OnAppRefresh() => RefreshList();

        public override void OnAppEnable()
        {
            base.OnAppEnable();
            RefreshList();
        }
        public override void OnPressRight()
        {
            if (m_InfoOpen){
                return;}

            m_ScrollView.HoldAnimationSelectedButton();
        }

        public override void OnPressUp()
        {
            if (m_InfoOpen){
                return;}

            m_ScrollView.Move(PhoneScroll.ScrollDirection.Previous, m_AudioManager);
            // Pushes the timer below zero to delay repeats: from 0 it goes to -0.4, so holding
            // must add 0.5 s before the first repeat and 0.1 s before each one after.
            continuousScrollTimer -= initialScrollInterval;
        }

        public override void OnPressDown(){
            if (m_InfoOpen){
                return;}

            m_ScrollView.Move(PhoneScroll.ScrollDirection.Next, m_AudioManager);
            continuousScrollTimer -= initialScrollInterval;
        }

        public override void OnHoldUp()
        {
            if (m_InfoOpen){
                return;}
            continuousScrollTimer += Core.dt;
            if (continuousScrollTimer >= continuousScrollInterval)
            {
                continuousScrollTimer = 0f;
                m_ScrollView.Move(PhoneScroll.ScrollDirection.Previous, m_AudioManager);
            }
        }

        public override void OnHoldDown(){
            if (m_InfoOpen){
                return;}
            continuousScrollTimer += Core.dt;
            if (continuousScrollTimer >= continuousScrollInterval){
                continuousScrollTimer = 0f;
                m_ScrollView.Move(PhoneScroll.ScrollDirection.Next, m_AudioManager);
            }
        }

        public override void OnReleaseUp()
        {
            // Reset so the next press starts its delay from zero.
            continuousScrollTimer = 0f;
        }

        public override void OnReleaseDown()
        {
            continuousScrollTimer = 0f;
        }

        public override void OnReleaseRight()
        {
            if (m_InfoOpen){
                return;}

            OpenInfo();
        }

        public override void OnReleaseLeft()
        {
            if (m_InfoOpen)
            {
                CloseInfo();
                return;
            }
            
            MyPhone.CloseCurrentApp();
        }


        

        private void RefreshList()
        {
            // Previous entry count: zero, on the first call or after an empty list, picks
            // SetListContent, and otherwise the existing content is updated.
            int stuckToPosition = 0;
            if (GraffitiArt != null){
                stuckToPosition = GraffitiArt.Count;
            }

            GraffitiArt = new List<GraffitiAppEntry>();
            for (var i = 0; i < Unlockables.Length; i++)
            {
                if (Core.Instance.Platform.User.GetUnlockableSaveDataFor(Unlockables[i]).IsUnlocked)
                {
                    GraffitiArt.Add(Unlockables[i] as GraffitiAppEntry);
                }
            }

            // Orders by Size in enum order and breaks ties by Artist.
            GraffitiArt.Sort((a,b) =>
            {
                int returnNum = a.Size.CompareTo(b.Size);
                if (returnNum == 0)
                    return a.Artist.CompareTo(b.Artist);
                return returnNum;
            });

            if (stuckToPosition == 0){
                m_ScrollView.SetListContent(GraffitiArt.Count);
            }
            else{
                m_ScrollView.UpdateListContent(GraffitiArt.Count);
            }
        }

        public void OpenInfo()
        {
            m_InfoPanel.Show(GraffitiArt[m_ScrollView.GetContentIndex()]);
            m_InfoOpen = true;

            var buttons = m_ScrollView.GetButtons();
            // Dims every button while the panel is open.
            for (var i = 0; i < buttons.Length; i++)
            {
                (buttons[i] as GraffitiScrollButton).SetDimOpacity(0.7f, 0.15f);
            }
            
            (m_ScrollView.SelectedButtton as PhoneScrollUnlockableButton).SetUnread(false);
            m_ScrollView.ActivateAnimationSelectedButton();
        }

        public void CloseInfo()
        {
            m_InfoPanel.Hide();
            m_InfoOpen = false;
            
            var buttons = m_ScrollView.GetButtons();
            for (var i = 0; i < buttons.Length; i++)
            {
                (buttons[i] as GraffitiScrollButton).SetDimOpacity(0f, 0.15f);
            }
        }

        public override void OpenContent(AUnlockable unlockable, bool appAlreadyOpen)
        {
            if (unlockable == null){
                return;}

            if (appAlreadyOpen){
                RefreshList();}

            // Scrolls to the unlockable's place in GraffitiArt, then opens the panel or, if it is
            // already open, swaps its content.
            m_ScrollView.FindAndMoveTo(unlockable, GraffitiArt, m_AudioManager);
            if (!m_InfoOpen)
            {
                OpenInfo();
                return;
            }

            m_InfoPanel.Show(GraffitiArt[m_ScrollView.GetContentIndex()]);
        }
    }
}
