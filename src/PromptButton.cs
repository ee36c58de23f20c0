/*
 * A menu button that selects itself on hover and plays the pressed transition on click. When
 * selected, it forces its companion button back to normal visuals, so a paired button keeps no
 * leftover selected look.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Reptile
{
	public class PromptButton : Button
	{
		[SerializeField]
		private PromptButton companionButton;

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			Select();
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			base.OnPointerClick(eventData);
			DoStateTransition(SelectionState.Pressed, instant: false);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			DoStateTransition(SelectionState.Selected, instant: false);
			// companionButton must be assigned, since it is dereferenced without a check.
			companionButton.DoStateTransition(SelectionState.Normal, instant: false);
		}
	}
}
