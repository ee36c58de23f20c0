/*
 * Runs the phone's camera app: it shows the live phone camera image, cycles post-processing
 * filters, swaps cameras and takes photos. Each shot runs one reusable tween sequence that closes
 * the aperture, saves through the shared PhotosManager, plays a flash and a flying frame, reopens,
 * and then waits in a coroutine for the save to finish. m_TakingPhoto is raised at the start of
 * that sequence and cleared on a save error, on disable, or when the wait ends. m_Allowed blocks
 * new shots once an error or full-storage message is shown, and only OnAppEnable turns it back on.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Object = UnityEngine.Object;

namespace Reptile.Phone
{
	public class AppCamera : App
	{
		public delegate void OnSavedPhotoDelegate(Camera camera);
		/// <summary>
		/// Raised after the asynchronous save reports a result other than BUSY, with the camera
		/// that was current at that moment.
		/// </summary>
		public static event OnSavedPhotoDelegate OnSavedPhoto;

		public delegate void OnTakenPhotoDelegate(Camera camera);
		/// <summary>
		/// Raised before the photo sequence starts, and only when the shot was not blocked.
		/// </summary>
		public static event OnTakenPhotoDelegate OnTakenPhoto;

		private const float FlashDuration = 0.2f;

		/// <summary>
		/// Cleared by ShowMessagePanel, so an error or full-storage message stops further shots
		/// until the app is enabled again.
		/// </summary>
		private bool m_Allowed = true;

		/// <summary>
		/// Set by the first step of photoSequence, so repeated presses cannot restart a shot that
		/// is still running.
		/// </summary>
		private bool m_TakingPhoto = false;

		[SerializeField]
		private PostProcessProfile[] m_PhoneFilters;
		private int m_FilterIndex = 0;

		private float apertureDuration = 0.07f;
		private float aperturePause = 0.04f; 

		protected override void OnAppTerminate()
		{
			// The sequence is built with auto-kill off, so it has to be killed explicitly here.
			if(photoSequence != null)
			{
				photoSequence.Kill();
			}

			m_PhotosManager = null;
			m_CameraDisplay.texture = null;
		}

		public override void OnAppEnable()
		{
			base.OnAppEnable();

			m_Allowed = true;
			m_MessagePanel.SetActive(false);
			m_PhotosManager = MyPhone.GetAppInstance<AppPhotos>().PhotosManager;

			PlayerPhoneCameras.Instance.SetActive(true);
			// Builds the photo sequence only on the first enable; later calls return at once and
			// reuse it.
			TakePhotoSetup();

			if(m_CameraDisplay.texture == null)
			{
				m_CameraDisplay.texture = PlayerPhoneCameras.Instance.CameraTexture;
			}

			if(m_PhotosManager.IsPhotoStorageFull())
			{
				ShowMessagePanel("PHOTOS_FULL");
			}
		}

		public override void OnAppDisable()
		{
			// Disabling in the middle of a shot rewinds the aperture tween to its start and clears
			// the flag, so the next enable can shoot again.
			if(photoSequence.IsPlaying())
			{
				photoSequence.Rewind(true);
				m_TakingPhoto = false;
			}

			PlayerPhoneCameras cameras = PlayerPhoneCameras.Instance;
			if(cameras != null)
			{ 
				cameras.SetActive(false);
			}

			WorldHandler handler = WorldHandler.instance;
			if(handler == null) return;
			Player player = handler.GetCurrentPlayer();
			if(player == null) return;
			player.PhoneHand = Vector2.zero;
		}

		public override void OnAppUpdate()
		{
			UpdatePlayerHand();
		}

		private void UpdatePlayerHand()
		{
			Player player = WorldHandler.instance.GetCurrentPlayer();

			// Horizontal dot product of the player's facing with the camera's left. For unit
			// vectors it is 1 when the player faces the camera's left, -1 when facing its right,
			// and 0 when facing along the view.
			float facingLeftDot = Vector2.Dot(
				new Vector2(
					player.forward.x, 
					player.forward.z
				),
				new Vector2(
					player.cam.transform.left().x, 
					player.cam.transform.left().z
				)
			);

			float cameraPitch = player.cam.cam.transform.eulerAngles.x;

			// eulerAngles.x lies in 0..360. Mapping values above 180 to negative gives a signed
			// pitch, so 350 becomes -10.
			if(cameraPitch > 180f) cameraPitch -= 360f;

			// The pitch is scaled by 1/40 and negated. A pitch of -10 gives a hand y of 0.25.
			player.PhoneHand = new Vector2(facingLeftDot, -(cameraPitch / 40f));
		}

		public override void OnPressDown()
		{
			m_SwapButton.Hold();
		}

		public override void OnReleaseDown()
		{
			PlayerPhoneCameras.Instance.SwapCamera();
			m_SwapButton.Release();
		}

		public override void OnPressRight()
		{
			m_PhotoButton.Hold();
		}
		
		public override void OnReleaseRight()
		{
			if(!m_TakingPhoto)
			{
				TakePhoto();
			}
			m_PhotoButton.Release();
		}

		public override void OnPressUp()
		{
			m_FilterButton.Hold();
		}
		
		public override void OnReleaseUp()
		{
			// Cycles through the filters and wraps around: with three filters, index 2 goes to 0.
			// The array must not be empty.
			m_FilterIndex = (m_FilterIndex + 1) % m_PhoneFilters.Length;
			ApplyFilter(m_FilterIndex);
			
			m_FilterButton.Release();
		}

		private void TakePhoto()
		{
			if (!m_Allowed || m_TakingPhoto)
			{
				return;
			}

			if (OnTakenPhoto != null)
			{
				Camera camera = PlayerPhoneCameras.Instance.GetCurrentCamera();
				OnTakenPhoto.Invoke(camera);
			}

			// Restart replays the kept sequence from its start. An earlier save error leaves it
			// paused partway through.
			photoSequence.Restart();
		}

		Sequence photoSequence;
		private Texture2D pic;
		bool pictureSaveResult;

		private void TakePhotoSetup()
		{
			if(photoSequence != null) return;
			photoSequence = DOTween.Sequence();
			// With auto-kill off the sequence survives completion, so TakePhoto can restart it
			// each time.
			photoSequence.SetAutoKill(false);
			photoSequence.Pause();

			photoSequence.AppendCallback(() => m_TakingPhoto = true);

			// Close Aperture
			photoSequence.Append(DOTween.To(
				 () => m_Aperture.AptertureAngle,
				x => m_Aperture.AptertureAngle = x,
				 CameraAperture.CLOSED_ANGLE,
				 apertureDuration
			).SetEase(Ease.Linear));

			// Save Photo
			photoSequence.AppendCallback(() =>
			{ //Take Photo
				PlayerPhoneCameras cam = PlayerPhoneCameras.Instance;
				// The save also hands back the texture in pic, which the visual-effect callback
				// shows two steps later.
				pictureSaveResult = m_PhotosManager.SavePhoto(cam.CameraTexture, cam.TextureSize, out pic);

				if(!pictureSaveResult) // Something went wrong, try again
				{
					ShowMessagePanel("PHOTOS_ERROR");
					m_TakingPhoto = false;
					// Pausing here stops the rest of the sequence, so no flash, no reopen and no
					// save event follow a failed save.
					photoSequence.Pause();
				}
				else if(m_PhotosManager.IsPhotoStorageFull())
				{
					ShowMessagePanel("PHOTOS_FULL");
				}
			});

			photoSequence.AppendInterval(aperturePause); // A little more closed before opening again

			// Visual effect
			photoSequence.AppendCallback(() => PictureTakenEffect(pic));

			// Open Aperture
			photoSequence.Append(DOTween.To(
				() => m_Aperture.AptertureAngle,
				x => m_Aperture.AptertureAngle = x,
				CameraAperture.OPEN_ANGLE,
				apertureDuration
			).SetEase(Ease.Linear));

			photoSequence.AppendInterval(1f); // Wait a little bit

			// Wait until Photo is saved
			photoSequence.AppendCallback(() => Core.Instance.StartCoroutine(WaitForPhotoSavingComplete()));
		}

		private System.Collections.IEnumerator WaitForPhotoSavingComplete()
		{
			var result = ATransaction.TransactionStatus.BUSY;
			// Polls lastSaveResult once per frame until it leaves BUSY. The loop also ends if
			// OnAppTerminate has cleared the manager, and in that case no save event fires.
			while (m_PhotosManager != null && result == ATransaction.TransactionStatus.BUSY)
			{
				result = m_PhotosManager.lastSaveResult;
				yield return null;
			}
			if (m_PhotosManager != null)
			{
				TriggerPostPhotoSaveSuccesEvent();
			}
			m_TakingPhoto = false;
		}

		public void PictureTakenEffect(Texture2D tex)
		{
			// Each shot spawns a new frame under Content. The frame destroys itself when its
			// animation ends.
			Pictureframe pictureframe = Object.Instantiate<GameObject>(m_PictureframePrefab, Content).GetComponent<Pictureframe>();
			pictureframe.SetPicture(tex);
			pictureframe.StartAnimation();

			// Flash
			m_FlashOverlay.color = Color.white;
			// The overlay jumps to opaque white and fades out over FlashDuration (0.2s).
			m_FlashOverlay.DOFade(0f, FlashDuration);
		}
		
		public void ApplyFilter(int filterIndex)
		{
			PlayerPhoneCameras.Instance.ApplyFilter(m_PhoneFilters[filterIndex]);
		}

		private void ShowMessagePanel(string localizationKey)
		{
			m_MessagePanel.SetActive(true);

			m_MessageText.AssignAndUpdateText(localizationKey, GroupOptions.Text);

			m_Allowed = false;
		}

		private void HideMessagePanel(bool allowed)
		{
			m_MessagePanel.SetActive(false);
			m_Allowed = allowed;
		}

		private void TriggerPostPhotoSaveSuccesEvent()
		{
			if (OnSavedPhoto != null)
			{
				Camera camera = PlayerPhoneCameras.Instance.GetCurrentCamera();
				OnSavedPhoto.Invoke(camera);
			}
		}

		[Space(5f)]

		[Header("Components")]
		[SerializeField]
		private RawImage m_CameraDisplay;
		[SerializeField]
		private Image m_FlashOverlay;
		[SerializeField]
		private GameObject m_PictureframePrefab;
		[SerializeField]
		private GameObject m_MessagePanel;

		[SerializeField]
		private CameraAperture m_Aperture;

		[SerializeField]
		private CameraButton m_PhotoButton;
		[SerializeField]
		private CameraButton m_FilterButton;
		[SerializeField]
		private CameraButton m_SwapButton;

		[SerializeField]
		private TMProLocalizationAddOn m_MessageText;
		private PhotosManager m_PhotosManager;
		
		internal void SetCameraTexture(Texture cameraTexture)
		{
			m_CameraDisplay.texture = cameraTexture;
		}
	}
}
