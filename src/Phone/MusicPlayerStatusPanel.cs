/*
 * Shows the now-playing title, artist, progress and play/pause state. UpdatePanel, called every
 * frame by the app, first spots a track change by comparing the current track's instance ID with
 * the last one seen, then fills the progress bar and updates the status icon. On a change,
 * OnNewTrack slides and fades out whichever labels differ, swaps their text while hidden, and
 * slides them back in. Initalize must run before UpdatePanel, since it stores the app and player
 * used there.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Reptile.Phone
{
    public class MusicPlayerStatusPanel : MonoBehaviour
    {
		/// <summary>
		/// How far the outgoing label slides right, and the negative x the new text starts from.
		/// Each half of a label animation lasts TEXT_DURATION * 0.5 = 0.075 seconds.
		/// </summary>
		private const float TEXT_TRAVEL = 100f;
		private const float TEXT_DURATION = 0.15f;
		private const Ease TEXT_EASEIN = Ease.Linear;
		private const Ease TEXT_EASEOUT = Ease.Linear;
		private const float ARTIST_DELAY = 0.07f;
		private const float ICON_BOUNCE = 0.5f;

		[SerializeField]
		private TextMeshProUGUI m_TitleLabel;
		[SerializeField]
		private TextMeshProUGUI m_ArtistLabel;
		[SerializeField]
		private Image m_ProgressBar;
		[SerializeField]
		private Image m_StatusImage;
		[SerializeField]
		private Sprite[] m_StatusIcons;

		private AppMusicPlayer m_MusicApp;
		private IMusicPlayer m_MusicPlayer;

        private MusicTrack m_CurrentTrack;
		/// <summary>
		/// -1 marks that nothing has been shown yet; the panel reacts whenever the current track's
		/// instance ID differs from trackInstanceId.
		/// </summary>
		private int m_TrackIndex = -1;
        private int trackInstanceId = -1;


        public void Initalize(AppMusicPlayer musicApp)
        {
            m_MusicApp = musicApp;
            m_MusicPlayer = Core.Instance.AudioManager.MusicPlayer;
            m_TitleLabel.text = "";
            m_ArtistLabel.text = "";
		}

		public void UpdatePanel()
        {
            EventListenerUpdate();
            ProgressbarUpdate();
            StatusIconUpdate();
        }

        /// <summary>
        /// The comparison uses the object's instance ID, not the index, so a different track object
        /// at the same index still counts as a change.
        /// </summary>
        private void EventListenerUpdate()
        {
            if(    m_MusicApp.GetMusicTrack(m_MusicPlayer.CurrentTrackIndex).GetInstanceID() != trackInstanceId)
            {
                m_TrackIndex = m_MusicPlayer.CurrentTrackIndex;
                trackInstanceId = m_MusicApp.GetMusicTrack(m_TrackIndex).GetInstanceID();
                OnNewTrack(m_MusicApp.GetMusicTrack(m_TrackIndex));
            }

           
        }

        private void ProgressbarUpdate()
        {
            // Fraction played; for example, 30 of 120 seconds gives a fill of 0.25.
            m_ProgressBar.fillAmount = (float)m_MusicPlayer.CurrentTrackTime / (float)m_MusicPlayer.CurrentTrackMaxTime;
        }

        private void StatusIconUpdate()
        {
            // Play icon and bounce to the beat
			if (m_MusicPlayer.IsPlaying)
			{
                m_StatusImage.sprite = m_StatusIcons[0];
                // Scale is 1 + band0 * 0.5 - 0.25, so a first-band value of 0 gives 0.75, 0.5
                // gives 1.0 and 1 gives 1.25.
                var newScale = Vector3.one * (1 + m_MusicApp.AudioVisualizer.AudioBandsBuffer[0] * ICON_BOUNCE - ICON_BOUNCE/2);
                m_StatusImage.rectTransform.localScale = newScale;
			}
			// Pause icon!
			else
			{
                m_StatusImage.sprite = m_StatusIcons[1];
                // While paused, the scale eases back toward 1 by a frame-rate-scaled step of 15
                // per second instead of snapping.
                m_StatusImage.rectTransform.localScale = Vector3.Lerp(m_StatusImage.rectTransform.localScale, Vector3.one, 15f * Time.deltaTime);
			}
		}

        /// <summary>
        /// Title and artist are checked separately, so a new track by the same artist animates only
        /// the title.
        /// </summary>
        private void OnNewTrack(MusicTrack newTrack)
        {
            // Animate out the current text and set the new text once the label is offscreen
            if (m_CurrentTrack == null || newTrack.Title != m_CurrentTrack.Title)
			{
                Sequence animationSequence = DOTween.Sequence();
				animationSequence
					.Append(
						m_TitleLabel.rectTransform.DOAnchorPosX(TEXT_TRAVEL, TEXT_DURATION * 0.5f)
							.SetEase(TEXT_EASEIN)
					)
					.Join(
						m_TitleLabel.DOFade(0f, TEXT_DURATION * 0.5f)
							.SetEase(TEXT_EASEIN)
					)
					.AppendCallback(() =>
					{
						m_TitleLabel.rectTransform.anchoredPosition = new Vector2(-1 * TEXT_TRAVEL, m_TitleLabel.rectTransform.anchoredPosition.y);
					})
					.AppendCallback(() =>
					{
						// The text changes only after the label has faded out and jumped to
						// -TEXT_TRAVEL, so the swap is never visible.
						m_TitleLabel.text = newTrack.Title;
					})
					.Append(
						m_TitleLabel.rectTransform.DOAnchorPosX(-780f, TEXT_DURATION * 0.5f)
							.SetEase(TEXT_EASEOUT)
					)
					.Join(
						m_TitleLabel.DOFade(1f, TEXT_DURATION * 0.5f)
							.SetEase(TEXT_EASEOUT)
					);

				animationSequence.Play();
			}

			// Animate out the current text and set the new text once the label is offscreen
			if (m_CurrentTrack == null || newTrack.Artist != m_CurrentTrack.Artist)
			{
                Sequence animationSequence = DOTween.Sequence();
				animationSequence
					.Append(
						m_ArtistLabel.rectTransform.DOAnchorPosX(TEXT_TRAVEL, TEXT_DURATION * 0.5f)
							.SetEase(TEXT_EASEIN)
					)
					.Join(
						m_ArtistLabel.DOFade(0f, TEXT_DURATION * 0.5f)
							.SetEase(TEXT_EASEIN)
					)
					.AppendCallback(() =>
					{
						m_ArtistLabel.rectTransform.anchoredPosition = new Vector2(-1 * TEXT_TRAVEL, m_ArtistLabel.rectTransform.anchoredPosition.y);
					})
					.AppendCallback(() =>
					{
						m_ArtistLabel.text = newTrack.Artist;
					})
					.Append(
						m_ArtistLabel.rectTransform.DOAnchorPosX(-795f, TEXT_DURATION * 0.5f)
							.SetEase(TEXT_EASEOUT)
					)
					.Join(
						m_ArtistLabel.DOFade(1f, TEXT_DURATION * 0.5f)
							.SetEase(TEXT_EASEOUT)
					);

				// The artist sequence is given a delay of ARTIST_DELAY (0.07 s), so it trails the
				// title.
				animationSequence.Play().SetDelay(ARTIST_DELAY);
			}

			// Stored after both checks, so the next call compares against this track.
			m_CurrentTrack = newTrack;
		}
    }
}
