/*
 * One row of the track list. It shows a track's title and artist, swaps sprite, colours and arrow
 * when selected, and spins a disc while its track is the current one. ConstantUpdate compares the
 * cached m_TrackIsPlaying flag with whether the app's current track is this button's content, and
 * runs the start or stop step only when they differ. SetMusicApp must be called before SetContent
 * or ConstantUpdate, because both ask the app for the current track.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace Reptile.Phone
{
    public class MusicPlayerTrackButton : PhoneScrollUnlockableButton
    {
        #region Fields

        [SerializeField]
        private Color m_TitleColorNormal = Color.white;
        [SerializeField]
        private Color m_TitleColorSelected = Color.white;
        [SerializeField]
        private Color m_ArtistColorNormal = Color.white;
        [SerializeField]
        private Color m_ArtistColorSelected = Color.white;
        [SerializeField]
        private GameObject m_ArrowObject;
        [SerializeField]
        private Image m_ButtonImage;
        [SerializeField]
        private Image m_Disc;
        [SerializeField]
        private TextMeshProUGUI m_TitleLabel;
        [SerializeField]
        private TextMeshProUGUI m_ArtistLabel;
        [SerializeField]
        private Sprite m_DefaultSprite;
        [SerializeField]
        private Sprite m_HighlightSprite;
        [SerializeField]
        private Sprite[] m_DiscSpritesDefault;
        [SerializeField]
        private Sprite[] m_DiscSpritesBlurred;
        [SerializeField]
        private float m_DiscSpeed = 100;

        private AppMusicPlayer m_MusicApp;

        /// <summary>
        /// Result of IsMyTrackPlaying as last acted on, so each start or stop runs once per change.
        /// </summary>
        private bool m_TrackIsPlaying = false;
       
        #endregion

        public void SetMusicApp(AppMusicPlayer musicApp)
        {
            m_MusicApp = musicApp;
        }

        /// <summary>
        /// Content is read as a MusicTrack. If the new track isn't the current one, the flag is
        /// cleared and the disc angle is reset at once, with no tween.
        /// </summary>
        public override void SetContent(AUnlockable content)
        {
            base.SetContent(content);
            var musicTrack = content as MusicTrack;
            m_TitleLabel.text = musicTrack.Title;
            m_ArtistLabel.text = musicTrack.Artist;
            if (!IsMyTrackPlaying())
                OnTrackEnds(true);
        }

        protected override void OnSelect(bool skipAnimations=false)
        {
            base.OnSelect();
            m_ButtonImage.sprite = m_HighlightSprite;
            m_TitleLabel.color = m_TitleColorSelected;
            m_ArtistLabel.color = m_ArtistColorSelected;
            m_ArrowObject.SetActive(true);
        }

        protected override void OnDeselect(bool skipAnimations = false)
        {
            base.OnDeselect();
            m_ButtonImage.sprite = m_DefaultSprite;
            m_TitleLabel.color = m_TitleColorNormal;
            m_ArtistLabel.color = m_ArtistColorNormal;
            m_ArrowObject.SetActive(false);
        }

        protected override void ConstantUpdate()
        {
            if (m_TrackIsPlaying && !IsMyTrackPlaying())  
            {
                OnTrackEnds(false);            
            }

            if (!m_TrackIsPlaying && IsMyTrackPlaying())
            {
                OnTracksPlays();
            }

            DiscUpdate();
        }

        /// <summary>
        /// True only when the app has a current track and it is the same object as this button's
        /// content.
        /// </summary>
        private bool IsMyTrackPlaying()
        {
            var activeTrack = m_MusicApp.GetCurrentMusicTrack();
            return activeTrack != null && (AssignedContent as MusicTrack) == activeTrack;
        }

        private void OnTracksPlays()
        {
            m_TrackIsPlaying = true;
        }

        private void OnTrackEnds(bool instantStop)
        {
            m_TrackIsPlaying = false;
            if (instantStop)
            {
                m_Disc.rectTransform.eulerAngles = Vector3.zero;
            }
            else
            {
                // When playback moves to another track, the disc turns back to 0 over 1 second
                // with an exponential ease-out.
                m_Disc.rectTransform.DORotate(Vector3.zero, 1, RotateMode.FastBeyond360).SetEase(Ease.OutExpo);
            }
        }

        private void DiscUpdate()
        {
            if (m_TrackIsPlaying)
            {
                // The angle follows the playback position: with m_DiscSpeed 100, 2.5 seconds in
                // gives 250 degrees. Pausing therefore freezes the disc, and seeking jumps it.
                m_Disc.rectTransform.localEulerAngles = new Vector3(0, 0, m_MusicApp.GameMusicPlayer.CurrentTrackTime * m_DiscSpeed);
            }
            if (m_TrackIsPlaying && m_MusicApp.GameMusicPlayer.IsPlaying)
            {
                // IsSelected becomes index 1 when selected and 0 otherwise, so each sprite array
                // holds an unselected and a selected variant. The blurred pair is used only while
                // this track is current and actually playing.
                m_Disc.sprite = m_DiscSpritesBlurred[System.Convert.ToInt32(IsSelected)];
            }
            else
            {
                m_Disc.sprite = m_DiscSpritesDefault[System.Convert.ToInt32(IsSelected)];
            }
        } 
    }
}
