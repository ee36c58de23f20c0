#pragma warning disable 0649
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
	/// <summary>
	/// Heads-up display for the gameplay screen, refreshed each frame by the assigned player.
	/// </summary>
	public class GameplayUI : MonoBehaviour
	{
		public RectTransform gameplayScreen;

		public RectTransform graffitiScreen;		// The graffitiscreen UI child from the canvasobject

		public TextMeshProUGUI totalScoreLabel;
		public TextMeshProUGUI targetScoreLabel;
		public TextMeshProUGUI totalScoreTitleLabel;
		public TextMeshProUGUI targetScoreTitleLabel;
		public TextMeshProUGUI scoreCalcLabel;
		public TextMeshProUGUI scoreMultiplierLabel;
		public TextMeshProUGUI scoreTrickLabel;
		public TextMeshProUGUI trickNameLabel;
		public RectTransform currentTrickTransform;
		public TextMeshProUGUI tricksInComboLabel;

		public TextMeshProUGUI comboMascotLabel;
		public Image comboMascotIcon;
		public Image comboTimeOutBar;
		public Image comboTimeOutBackdrop;
		
		public Image contextGraffitiIcon;
		public Image contextTalkIcon;
		public Image breakChainsContextIcon;
		public TextMeshProUGUI contextLabel;
		public TextMeshProUGUI timeLimitLabel;
		public TextMeshProUGUI informationLabel;
		public TextMeshProUGUI musicCollectableUnlockInformation;

		public TextMeshProUGUI repLabel;		// The foreground text used in the rep count display
		public TextMeshProUGUI addRepLabel;		// The foreground text used when adding rep that shows how much rep you'll gain

		public RectTransform repField;			// The rectTransform used in the RepMeters
		public GameObject repGroup;				// The group of gameobjects that are displayed during the rep mini-challenges
		public GameObject challengeGroup;		// The group of gameobjects that are displayed during the boombox build and DJ challenges

		public Image chargeBar;			// The charge bar UI element - changes color!
		public Image chargeBarChunk;	// The standing chunk of the chargeBar
		public Color chargeBarDefaultColor;
		public float chargeBarDefaultColorIndex;
		public float chargeBarTrickingColorIndex;

		public TextMeshProUGUI graffitiTitle;		// The text component in the GraffitiIcon that displays the graffiti's name
		public TextMeshProUGUI graffitiNewLabel;		// The text component in the GraffitiIcon that displays the graffiti's new tag
		public Image graffitiTimerBar;
		public Image graffitiTimerBackdrop;

		public RawImage closeUp;
		
		internal Player assignedPlayer;

		public Sprite chargeBoost;				// The icon used when a boost item is collected
		public Sprite chargeBoostBig;			// The icon used when a BIG boost item is collected
		public Sprite musicCollectable;			// The icon used when a music track, or btp is collected
		public Sprite graffitiCollectable;		// The icon used when a graffiti is collected

		public AnimationCurve pickupScale;		// Scale curve that happens when something is picked up
		public AnimationCurve pickupBounce;		// Slide/bounce curve that happens when something is picked up
		public AnimationCurve pickupTransition;	// Hide curve that happens when a pickup gets transitioned away

		public AnimationCurve rushScale;		// Scale curve that happens when hyper charge rush mode is activated
		public AnimationCurve rushBounce;		// Slide/bounce curve that happens when hyper charge rush mode is activated
		public AnimationCurve rushTransition;	// Hide curve that happens when hyper charge rush mode is exited

		public AnimationCurve collectableScale;		// Scale curve that happens when something is picked up
		public AnimationCurve collectableBounce;	// Slide/bounce curve that happens when something is picked up
		public AnimationCurve collectableTransition;// Hide curve that happens when a pickup gets transitioned away

		public AnimationCurve fortuneScale;			// Scale curve that happens when the fortune cookie is set up
		public AnimationCurve fortuneBounce;		// Slide/bounce curve that happens when the fortune cookie is set up
		public AnimationCurve fortuneTransition;	// Hide curve that happens when the fortune collectable gets transitioned away

		public RectTransform maxChargePosition;		// The maximum position of the chargebar and apb meter

		public RectTransform musicCollectablePickupLocation;	// The location to put the collectable based on the upper limit RectTransform of the chargeBar

		public RectTransform healthBarGroup;			// The RectTransform that holds all the UI elements of the healthbar

		public Image healthBarFill;			// The healthbar fill
		public Image healthBarFillChunk;	// The standing chunk of the healthBarFill
		public Color healthBarDefaultColor;

		public const float healthBarFillMax = 248f;
		/// <summary>
		/// Precomputed reciprocal so callers multiply instead of divide. For example, 124 *
		/// inverseHealthBarFillMax = 0.5.
		/// </summary>
		public const float inverseHealthBarFillMax = 1f/healthBarFillMax;

		public RectTransform apb;		// The RectTransform of the apb meter

		public RectTransform wanted1;	// The RectTransform of the first star
		public RectTransform wanted2;	// The RectTransform of the second star
		public RectTransform wanted3;	// The RectTransform of the third star
		public RectTransform wanted4;	// The RectTransform of the fourth star
		public RectTransform wanted5;	// The RectTransform of the fifth star
		public RectTransform wanted6;	// The RectTransform of the sixth star

		public Image APBTimeOutBar;		// Arcadian Police Back-up time out bar image

		public RectTransform musicTrack;	// The RectTransform of the MusicTrackUpdate
		public TextMeshProUGUI musicTitleLabel;
		public TextMeshProUGUI musicArtistLabel;

		public GameObject contextLabelGameObject;
		public UIButtonGlyphComponent contextLabelUiButtonGlyphComponent;

		internal Vector3 lastScoreStartPos = Vector3.zero;

		public void Awake()
		{
			// Static event, so the handler is removed in OnDestroy. Otherwise the event would keep
			// calling a destroyed instance.
			StageManager.OnStageInitialized += OnStageInitialized;
		}

		public void Init()
		{
			gameObject.SetActive(true);
			gameplayScreen.gameObject.SetActive(false);
			graffitiScreen.gameObject.SetActive(false);

			apb.gameObject.SetActive(false);
			// The closeUp object stays active with its component disabled, so it is hidden without
			// deactivating the object.
			closeUp.gameObject.SetActive(true);
			closeUp.enabled = false;

			// Default colours are read from the scene values here, so Init must run before
			// anything recolours the bars.
			chargeBarDefaultColor = chargeBar.color;
			healthBarDefaultColor = healthBarFill.color;
			SetTrickingChargeBarActive(false);
			
			wanted1.gameObject.SetActive(false);
			wanted2.gameObject.SetActive(false);
			wanted3.gameObject.SetActive(false);
			wanted4.gameObject.SetActive(false);
			wanted5.gameObject.SetActive(false);
			wanted6.gameObject.SetActive(false);

			// These public fields are overwritten here from contextLabel.
			contextLabelGameObject = contextLabel.gameObject;
			contextLabelUiButtonGlyphComponent = contextLabelGameObject.GetComponent<UIButtonGlyphComponent>();
			
			HideContextLabelUI();
		}

		void OnStageInitialized()
		{
			gameplayScreen.gameObject.SetActive(true);
		}

		public void TurnOn(bool set)
		{
			gameplayScreen.gameObject.SetActive(set);
			// assignedPlayer must be set before this is called, since its phone's dynamic screen
			// is toggled along with the main screen.
			assignedPlayer.phone.dynamicGameplayScreen.gameObject.SetActive(set);
		}

		public void LateUpdate()
		{
			// Unity's object checks treat destroyed objects as missing. LateUpdate runs after
			// every Update, so the display shows this frame's final state.
			if (!gameplayScreen.gameObject.activeSelf || !assignedPlayer || !WorldHandler.instance) {
				return;
			}
			assignedPlayer.UpdateUIDisplay();
		}
		
		private void OnDestroy()
		{
			StageManager.OnStageInitialized -= OnStageInitialized;
		}
		
		public void ShowContextLabelUI()
		{
			// Skips SetActive when the object is already in the wanted state.
			if(contextLabelGameObject.activeSelf)
				return;
			
			contextLabelGameObject.SetActive(true);
		}
		
		public void HideContextLabelUI()
		{
			if(!contextLabelGameObject.activeSelf)
				return;
			
			contextLabelGameObject.SetActive(false);
		}

		public void SetTrickingChargeBarActive(bool setActive)
		{
			if (setActive)
			{
				// The bar colour comes from a palette index in the material, not from Image.color.
				// The indices are float fields passed through SetFloat.
				chargeBar.material.SetFloat("_PaletteIndex", chargeBarTrickingColorIndex);
			}
			else
			{
				chargeBar.material.SetFloat("_PaletteIndex", chargeBarDefaultColorIndex);
			}
		}
	}
}
