// Stand-in for the Unity engine: Scrollbar, a 0..1 position with a handle size, moved by navigation.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
		public enum Direction
		{
			LeftToRight,
			RightToLeft,
			BottomToTop,
			TopToBottom
		}

		[Serializable]
		public class ScrollEvent : UnityEvent<float>
		{
		}

		[SerializeField] private Direction m_Direction = Direction.LeftToRight;
		[SerializeField] private float m_Value;
		[SerializeField] private float m_Size = 0.2f;
		[SerializeField] private int m_NumberOfSteps = 0;
		[SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

		public Direction direction { get { return m_Direction; } set { m_Direction = value; } }

		/// <summary>Between 0 and 1, snapped to the steps when numberOfSteps is over 1.</summary>
		public float value
		{
			get
			{
				float val = m_Value;
				if (m_NumberOfSteps > 1)
				{
					val = Mathf.Round(val * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
				}
				return val;
			}
			set { Set(value); }
		}

		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }

		public int numberOfSteps { get { return m_NumberOfSteps; } set { m_NumberOfSteps = value; Set(m_Value); } }

		public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		private float stepSize => m_NumberOfSteps > 1 ? 1f / (m_NumberOfSteps - 1) : 0.1f;

		private bool horizontal => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;

		private bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

		public virtual void SetValueWithoutNotify(float input)
		{
			Set(input, false);
		}

		private void Set(float input, bool sendCallback = true)
		{
			float currentValue = m_Value;
			// Clamped to 0..1 here, whereas Unity's scrollbar stores the input unclamped, so a
			// value past either end is kept there.
			m_Value = Mathf.Clamp01(input);
			if (currentValue == value)
			{
				return;
			}
			// Nothing moves on a change here; Unity's scrollbar also repositions its handle before
			// raising onValueChanged.
			if (sendCallback)
			{
				m_OnValueChanged.Invoke(value);
			}
		}

		/// <summary>Along the bar's axis a move steps the value, unless the navigation names a neighbour there.</summary>
		public override void OnMove(AxisEventData eventData)
		{
			if (!StepOnMove(eventData, horizontal, reverseValue, sign => Set(Mathf.Clamp01(value + sign * stepSize))))
			{
				base.OnMove(eventData);
			}
		}

		public override Selectable FindSelectableOnLeft()
		{
			return navigation.mode == Navigation.Mode.Automatic && horizontal ? null : base.FindSelectableOnLeft();
		}

		public override Selectable FindSelectableOnRight()
		{
			return navigation.mode == Navigation.Mode.Automatic && horizontal ? null : base.FindSelectableOnRight();
		}

		public override Selectable FindSelectableOnUp()
		{
			return navigation.mode == Navigation.Mode.Automatic && !horizontal ? null : base.FindSelectableOnUp();
		}

		public override Selectable FindSelectableOnDown()
		{
			return navigation.mode == Navigation.Mode.Automatic && !horizontal ? null : base.FindSelectableOnDown();
		}
	}
}
