/*
 * Drives a menu button that cycles an index through maxOptions values. Left and right navigation
 * step backward and forward, and click or submit step forward; each step raises OnChanged with the
 * button, so listeners read CurrentIndex and set the label through SetLabelText. SetupOptions
 * supplies the starting index, count and label, and the button never changes the label itself.
 */
using TMPro;
using UnityEngine.EventSystems;

namespace Reptile
{
	public class MultiOptionButton : TextMeshProMenuButton
	{
		public delegate void SelectionChangedDelegate(MultiOptionButton multiOptionButton);

		public event SelectionChangedDelegate OnChanged;

		public int CurrentIndex => currentIndex;

		[UnityEngine.SerializeField]
		private TextMeshProUGUI optionText;

		private int currentIndex;
		private int maxOptions;

		/// <summary>
		/// Returning null keeps focus on this button, so horizontal navigation changes the value
		/// instead of moving the selection.
		/// </summary>
		public override UnityEngine.UI.Selectable FindSelectableOnLeft()
		{
			SelectPreviousOption();
			HandleChangedValue();
			
			return null;
		}

		public override UnityEngine.UI.Selectable FindSelectableOnRight()
		{
			SelectNextOption();
			HandleChangedValue();
			
			return null;
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			base.OnPointerClick(eventData);
			
			SelectNextOption();
			HandleChangedValue();
		}

		public override void OnSubmit(BaseEventData eventData)
		{
			base.OnSubmit(eventData);
			
			SelectNextOption();
			HandleChangedValue();
		}

		public void SetupOptions(string currentOption, int currentIndex, int maxOptions)
		{
			this.currentIndex = currentIndex;
			this.maxOptions = maxOptions;
			SetLabelText(currentOption);
		}

		public void SetLabelText(string text)
		{
			optionText.SetText(text);
		}

		public void DisableButton()
		{
			gameObject.SetActive(false);
			optionText.gameObject.SetActive(false);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Clearing the event on destroy drops its references to every subscriber.
			OnChanged = null;
		}

		#region option handling

		/// <summary>
		/// Wraps around: with maxOptions 3, index 2 steps forward to 0, and SelectPreviousOption
		/// steps index 0 back to 2.
		/// </summary>
		private void SelectNextOption()
		{
			currentIndex++;
			if (currentIndex == maxOptions)
			{
				currentIndex = 0;
			}
		}

		private void SelectPreviousOption()
		{
			currentIndex--;
			if (currentIndex < 0)
			{
				currentIndex = maxOptions - 1;
			}
		}

		#endregion

		private void HandleChangedValue()
		{
			if (OnChanged != null)
			{
				OnChanged(this);
			}
		}
	}
}
