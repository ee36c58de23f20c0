/*
 * Runs the phone's music app. It sends directional input either to a scrolling track list or to a
 * shuffle toggle above it, and passes play, pause and shuffle requests to the game's music player.
 * The shared flag shuffleControlSelected decides which of the two gets each input: pressing up at
 * the top of the list hands focus to the shuffle control, and pressing or holding down hands it
 * back to the first list entry. OnAppInit must run first, because it fetches the music player and
 * sets up the list, status panel and analyzer that every later handler uses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Reptile.Phone
{
    public class AppMusicPlayer : App
    {
        #region Fields
        /// <summary>
        /// Scrolling list of track buttons; its content index picks the track that a right release
        /// plays or pauses.
        /// </summary>
        [SerializeField]
        private MusicPlayerTrackList m_TrackList;
        [SerializeField]
        [Space(5)]
        private MusicPlayerStatusPanel m_StatusPanel;
        /// <summary>
        /// Fed by the music audio source in OnAppInit, switched on only while the app is enabled,
        /// and exposed to the status panel as AudioVisualizer.
        /// </summary>
        [SerializeField]
        private AudioAnalyzer m_AudioAnalyzer;

        [SerializeField]
        private Sprite shuffleIcon;

        [SerializeField]
        private Sprite noShuffleIcon;

        /// <summary>
        /// Both shuffle icon images always get the same sprite, chosen from the player's shuffle
        /// state in SetShuffleIconImage.
        /// </summary>
        [SerializeField]
        private Image shuffleIconImageUnselected;
        [SerializeField]
        private Image shuffleIconImageSelected;

        /// <summary>
        /// Only one of these two objects is active at a time; SetShuffleControlVisuals picks which
        /// one.
        /// </summary>
        [SerializeField]
        private GameObject unselectedShuffleButton;
        [SerializeField]
        private GameObject selectedShuffleButton;

        /// <summary>
        /// Held time for auto-repeat scrolling. A press subtracts initialScrollInterval, so from 0
        /// the timer drops to -0.4, and holding must add about 0.5 seconds of Core.dt before it
        /// reaches 0.1 and the next move fires; after that a move fires every 0.1 seconds.
        /// </summary>
        private float continuousScrollTimer = 0;
        private const float initialScrollInterval = 0.4f;
        /// <summary>
        /// Also used as the duration of the shuffle button slide tweens.
        /// </summary>
        private const float continuousScrollInterval = 0.1f;

        /// <summary>
        /// If True, The Shuffle control will control the Shuffle Button, instead of moving to the list
        /// </summary>
        private bool shuffleControlSelected = false;

        #endregion

        private void Update()
        {
           
        }

        #region APP Implementation
        /// <summary>
        /// The analyzer is switched off right after its setup, so it runs only between OnAppEnable
        /// and OnAppDisable.
        /// </summary>
        protected override void OnAppInit()
        {
            GameMusicPlayer = Core.Instance.AudioManager.MusicPlayer;
            m_TrackList.InitalizeScrollView();
            m_StatusPanel.Initalize(this);
            m_AudioAnalyzer.Initalize(Core.Instance.musicAudioSource);
            DisableAudioAnalyzer();
        }

       
        public override void OnAppRefresh()
        {
            RefreshList();
        }

        /// <summary>
        /// Each time the app opens, focus starts on the track list. The player's current shuffle
        /// value is re-applied through ToggleShuffle so the icon matches it.
        /// </summary>
        public override void OnAppEnable()
        {
            base.OnAppEnable();
            RefreshList();
            EnableAudioAnalyzer();

            shuffleControlSelected = false;
            SetShuffleControlVisuals(shuffleControlSelected);
            ToggleShuffle(GameMusicPlayer.GetShuffle());
        }

        public override void OnAppDisable()
        {
            base.OnAppDisable();
            DisableAudioAnalyzer();
        }

        public void EnableAudioAnalyzer()
        {
            m_AudioAnalyzer.enabled = true;
        }

        public void DisableAudioAnalyzer()
        {
            m_AudioAnalyzer.enabled = false;
        }

        public override void OnAppUpdate()
        {
            m_StatusPanel.UpdatePanel();
            
            SetShuffleIconImage();
        }

        /// <summary>
        /// With shuffle focused, the press slides both shuffle buttons to x 0, and the release
        /// slides them back to -30; otherwise the highlighted track button plays its hold
        /// animation.
        /// </summary>
        public override void OnPressRight()
        {
            if (shuffleControlSelected)
            {
                selectedShuffleButton.transform.AsRectTransform().DOAnchorPosX(0, continuousScrollInterval).SetEase(Ease.Linear);
                unselectedShuffleButton.transform.AsRectTransform().DOAnchorPosX(0, continuousScrollInterval).SetEase(Ease.Linear);
            }
            else
            {
                m_TrackList.HoldAnimationSelectedButton();
            }
        }

        /// <summary>
        /// At content index 0, pressing up moves focus to the shuffle control and deselects every
        /// list button instead of scrolling. Elsewhere it moves up one entry and pushes the timer
        /// down by initialScrollInterval to delay auto-repeat.
        /// </summary>
        public override void OnPressUp()
        {
            if (m_TrackList.GetContentIndex() == 0)
            {
                shuffleControlSelected = true;
                SetShuffleControlVisuals(shuffleControlSelected);

                foreach (PhoneScrollButton button in m_TrackList.GetButtons())
                {
                    button.IsSelected = false;
                }
            }
            else
            {
                m_TrackList.Move(PhoneScroll.ScrollDirection.Previous, m_AudioManager);
                continuousScrollTimer -= initialScrollInterval;
            }
        }

        /// <summary>
        /// With shuffle focused, pressing down only returns focus to list button 0 and does not
        /// scroll.
        /// </summary>
        public override void OnPressDown()
        {
            if (shuffleControlSelected)
            {
                shuffleControlSelected = false;
                SetShuffleControlVisuals(shuffleControlSelected);
                m_TrackList.SelectButton(0);
            }
            else
            {
                m_TrackList.Move(PhoneScroll.ScrollDirection.Next, m_AudioManager);
                continuousScrollTimer -= initialScrollInterval;
            }
        }

        /// <summary>
        /// Auto-repeat adds Core.dt until the timer reaches continuousScrollInterval, then resets
        /// it and moves up one entry. Holding up while shuffle has focus does nothing.
        /// </summary>
        public override void OnHoldUp()
        {
            if (shuffleControlSelected)
            {
                return;
            }
            else
            {
                continuousScrollTimer += Core.dt;

                if (continuousScrollTimer >= continuousScrollInterval)
                {
                    continuousScrollTimer = 0;
                    m_TrackList.Move(PhoneScroll.ScrollDirection.Previous, m_AudioManager);
                }
            }

            
        }

        /// <summary>
        /// Holding down from the shuffle control returns focus to the list the same way a press
        /// does, and skips the repeat step for that frame.
        /// </summary>
        public override void OnHoldDown()
        {
            if(shuffleControlSelected)
            {
                shuffleControlSelected = false;
                SetShuffleControlVisuals(shuffleControlSelected);
                m_TrackList.SelectButton(0);
                return;
            }
            continuousScrollTimer += Core.dt;

                if (continuousScrollTimer >= continuousScrollInterval)
                {
                    continuousScrollTimer = 0;
                    m_TrackList.Move(PhoneScroll.ScrollDirection.Next, m_AudioManager);
                }
           
        }

        /// <summary>
        /// Releasing up or down clears the timer, so the next press starts again from the initial
        /// delay.
        /// </summary>
        public override void OnReleaseUp()
        {
            continuousScrollTimer = 0;
        }

        public override void OnReleaseDown()
        {
            continuousScrollTimer = 0;
        }

        /// <summary>
        /// Actions fire on release. On the shuffle control the release flips shuffle; on the list
        /// it pauses or resumes the current track, or starts the highlighted one.
        /// </summary>
        public override void OnReleaseRight()
        {
            if (shuffleControlSelected)
            {
                ToggleShuffle(!GameMusicPlayer.GetShuffle());
                selectedShuffleButton.transform.AsRectTransform().DOAnchorPosX(-30, continuousScrollInterval).SetEase(Ease.Linear);
                unselectedShuffleButton.transform.AsRectTransform().DOAnchorPosX(-30, continuousScrollInterval).SetEase(Ease.Linear);
            }
            else
            {
                // The list position is compared straight with the player's track index. This works
                // because RefreshList fills musicAlfabeticList with 0..n-1 in order, so position i
                // shows track i.
                if (m_TrackList.GetContentIndex() == GameMusicPlayer.CurrentTrackIndex)
                {
                    TogglePause();
                }
                else
                {
                    PlaySong(m_TrackList.GetContentIndex());
         
                    (m_TrackList.SelectedButtton as PhoneScrollUnlockableButton).SetUnread(false); //mark as read since it is listened to

                }

                m_TrackList.ActivateAnimationSelectedButton();
            }
        }

        #endregion

        #region Visuals

        /// <summary>
        /// With value true, the selected button is shown and both buttons slide to x -30; with
        /// false, both slide to 0. Moving both keeps them at the same x whichever one is visible.
        /// </summary>
        private void SetShuffleControlVisuals(bool value)
        {
            selectedShuffleButton.SetActive(value);
            unselectedShuffleButton.SetActive(!value);
            selectedShuffleButton.transform.AsRectTransform().DOAnchorPosX(value? -30 : 0, continuousScrollInterval).SetEase(Ease.Linear);
            unselectedShuffleButton.transform.AsRectTransform().DOAnchorPosX(value? -30 : 0, continuousScrollInterval).SetEase(Ease.Linear);
        }

        private void ToggleShuffle(bool value)
        {
            GameMusicPlayer.SetShuffle(value);
            SetShuffleIconImage();
        }

        private void SetShuffleIconImage()
        {
            // The chained assignment gives both images one sprite.
            shuffleIconImageSelected.sprite = shuffleIconImageUnselected.sprite = GameMusicPlayer.GetShuffle() ? shuffleIcon : noShuffleIcon;
        }

        #endregion

        /// <summary>
        /// Rebuilds the index map as 0..AmountOfTracks-1, then calls SetListContent for 0 or 1
        /// tracks and UpdateListContent for more. For example, 3 tracks give [0,1,2] and
        /// UpdateListContent(3).
        /// </summary>
        private void RefreshList()
        {
            m_TrackList.musicAlfabeticList = new List<int>();
            for (int i = 0; i < GameMusicPlayer.AmountOfTracks; i++)
            {
                m_TrackList.musicAlfabeticList.Add(i);
            }

            if (GameMusicPlayer.AmountOfTracks <= 1)
            {
                m_TrackList.SetListContent(GameMusicPlayer.AmountOfTracks);
            }
            else
            {
                m_TrackList.UpdateListContent(GameMusicPlayer.AmountOfTracks);
            }
        }

        #region Music Player Controls

        /// <summary>
        /// Starts the track from time 0 and flags its unlockable save data as seen.
        /// </summary>
        public void PlaySong(int index)
        {
            GameMusicPlayer.PlayFrom(index, 0);

            if (GameMusicPlayer.GetShuffle()) //if we're in shuffle mode, reshuffle
            {
                GameMusicPlayer.SetShuffle(true);
            }


            var track = GetMusicTrack(index);
            var unlockableSaveData = Core.Instance.Platform.User.GetUnlockableSaveDataFor(track);
            unlockableSaveData.HasSeen = true;
        }


        public void TogglePause()
        {
            if (GameMusicPlayer.IsPlaying)
            {
                GameMusicPlayer.Pause();
            }
            else
            {
                GameMusicPlayer.Play();
            }
        }
        #endregion


        #region Helper
        /// <summary>
        /// Wrappers that let the status panel and track buttons read tracks through this app.
        /// </summary>
        public MusicTrack GetMusicTrack(int index)
        {
            return GameMusicPlayer.GetMusicTrack(index);
        }

        public MusicTrack GetCurrentMusicTrack()
        {
            return GameMusicPlayer.GetMusicTrack(GameMusicPlayer.CurrentTrackIndex);
        }
        #endregion


        /// <summary>
        /// Moves the list selection to the given unlockable; null is ignored. If the app is already
        /// open, the list is rebuilt first so the search covers the current track count.
        /// </summary>
        public override void OpenContent(AUnlockable unlockable, bool appAlreadyOpen)
        {
            if (unlockable == null)
                return;

            if(appAlreadyOpen)
                RefreshList();

            m_TrackList.FindAndMoveTo(unlockable, m_AudioManager);
        }

        /// <summary>
        /// Assigned in OnAppInit and null before it.
        /// </summary>
        public IMusicPlayer GameMusicPlayer { get; private set; }

        public AudioAnalyzer AudioVisualizer { get { return m_AudioAnalyzer; } }
    }
}
