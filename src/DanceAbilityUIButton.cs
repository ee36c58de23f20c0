/*
 * Shows a radial-menu style image that swaps between a highlighted and a dehighlighted sprite,
 * reports whether a position around a circle falls inside its arc, and keeps a localized dance
 * name current. Awake caches the Image and the localizer, subscribes to language changes and
 * fetches the name, and OnDestroy unsubscribes. ShowButton and HideButton toggle the GameObject
 * and keep isActive in step with it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
	[RequireComponent(typeof(Image))]
	public class DanceAbilityUIButton : MonoBehaviour
	{
		public bool IsActive { get { return isActive; } }
		public string DanceName { get { return danceName; } }
		public int DanceSaveId { get { return danceSaveId; } }

		[SerializeField]
		private Sprite highlightedSprite = null;

		[SerializeField]
		private Sprite dehighlightedSprite = null;

		[SerializeField]
		private float circleArcMin = 0.85f;

		[SerializeField]
		private float circleArcMax = 0.15f;

		[SerializeField]
		private string danceNameLocalizationKey;

		[SerializeField]
		private int danceSaveId;

		private Image imageComponent;
		private IGameTextLocalizer localizer;
		private bool isActive;
		private string danceName;

		public void ShowButton()
		{
			gameObject.SetActive(true);
			isActive = true;
		}

		public void HideButton()
		{
			gameObject.SetActive(false);
			isActive = false;
		}

		/// <summary>
		/// Plays the selection-move menu sound each time it is called, then swaps the sprite, while
		/// Dehighlight only swaps the sprite.
		/// </summary>
		public void Highlight()
		{
			Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.selectionMove);
			imageComponent.sprite = highlightedSprite;
		}

		public void Dehighlight()
		{
			imageComponent.sprite = dehighlightedSprite;
		}

		/// <summary>
		/// When circleArcMin is greater than circleArcMax the arc wraps past 1 back to 0, so with
		/// the defaults 0.85 and 0.15 the values 0.9 and 0.1 are inside and 0.5 is not. Otherwise
		/// the arc is min inclusive and max exclusive.
		/// </summary>
		public bool IsInCircleArc(float circleArcPercentage)
		{
			if (circleArcMin > circleArcMax)
			{
				return circleArcPercentage >= circleArcMin || circleArcPercentage < circleArcMax;
			}
			else
			{
				return circleArcPercentage >= circleArcMin && circleArcPercentage < circleArcMax;
			}
		}

		protected void Awake()
		{
			imageComponent = GetComponent<Image>();
			localizer = Core.Instance.Localizer;
			localizer.OnLanguageChanged += OnLanguageChanged;
			// The name is fetched once here and again on each language change, so DanceName is
			// only valid after Awake.
			danceName = localizer.GetUserInterfaceText(danceNameLocalizationKey);
		}

		protected void OnDestroy()
		{
			if(localizer != null)
			{
				localizer.OnLanguageChanged -= OnLanguageChanged;
			}
		}

		private void OnLanguageChanged(IGameTextLocalizer localizer)
		{
			danceName = localizer.GetUserInterfaceText(danceNameLocalizationKey);
		}
	}
}
