/*
 * Provides a button that grows its RectTransform to enlargeToSize while selected and returns to
 * the size captured on enable, with menu sounds for selection and click. OnMove clears
 * playSoundOnSelect before navigating. OnDeselect, OnPointerExit and a pointer enter that selects
 * the button set it again. Awake hooks the click sound and caches the audio manager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Reptile
{
	public class SelectEnlargeButton : UnityEngine.UI.Button
	{
		public UnityEngine.Vector2 enlargeToSize = new UnityEngine.Vector2(48f, 48f);

		private RectTransform buttonRectTransform;
		private UnityEngine.Vector2 originalSize = UnityEngine.Vector2.zero;

		private AudioManager audioManager;
		private bool playSoundOnSelect = true;

		protected override void Awake()
		{
			base.Awake();

			this.buttonRectTransform = this.GetComponent<RectTransform>();
			this.originalSize = this.buttonRectTransform.sizeDelta;
			this.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnClickSound));

			this.audioManager = Core.Instance.AudioManager;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.buttonRectTransform = this.GetComponent<RectTransform>();
			// The resting size is recaptured on every enable. OnDisable restores it first, so a
			// button disabled while enlarged does not store the enlarged size as its resting size.
			this.originalSize = buttonRectTransform.sizeDelta;
		}

		protected override void OnDisable()
		{
			// Resets before the base class disables the button, while the RectTransform is still
			// cached.
			this.buttonRectTransform.sizeDelta = this.originalSize;
			base.OnDisable();
		}

		protected void OnClickSound()
		{
			this.audioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.confirm);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			this.buttonRectTransform.sizeDelta = this.enlargeToSize;

			if (this.playSoundOnSelect)
			{
				this.audioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.selectionMove);
			}
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			this.buttonRectTransform.sizeDelta = this.originalSize;
			this.playSoundOnSelect = true;
		}

		public override void OnMove(AxisEventData eventData)
		{
			this.playSoundOnSelect = false;
			base.OnMove(eventData);
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			// An already selected button gets no new OnSelect, so the highlight, enlargement and
			// sound are applied here directly. Otherwise Select() routes through OnSelect with
			// sound enabled.
			if (eventData.selectedObject == this.gameObject)
			{
				this.DoStateTransition(SelectionState.Highlighted, true);
				this.buttonRectTransform.sizeDelta = this.enlargeToSize;
				this.audioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.selectionMove);
			}
			else
			{
				this.playSoundOnSelect = true;
				this.Select();
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			this.buttonRectTransform.sizeDelta = this.originalSize;
			// Forces the Normal visual state on exit, so the button stops looking highlighted even
			// while it stays selected.
			this.DoStateTransition(SelectionState.Normal, true);
			this.playSoundOnSelect = true;
		}
	}
}
