// Stand-in for the Unity engine: Button, which raises onClick when clicked or submitted.
using System;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		/// <summary>How long a submitted button shows as pressed, in unscaled seconds.</summary>
		private const float SubmitPressDuration = 0.1f;

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		private void Press()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			Press();
		}

		/// <summary>Clicks, then shows the pressed state briefly.</summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			DoStateTransition(SelectionState.Pressed, false);
			StartCoroutine(OnFinishSubmit());
		}

		private IEnumerator OnFinishSubmit()
		{
			float elapsedTime = 0f;
			while (elapsedTime < SubmitPressDuration)
			{
				elapsedTime += Time.unscaledDeltaTime;
				yield return null;
			}
			DoStateTransition(currentSelectionState, false);
		}
	}
}
