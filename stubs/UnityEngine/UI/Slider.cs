// Stand-in for the Unity engine: Slider, a value between a minimum and a maximum moved by navigation or dragging.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
	{
		public enum Direction
		{
			LeftToRight,
			RightToLeft,
			BottomToTop,
			TopToBottom
		}

		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		private enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		[SerializeField] private RectTransform m_FillRect;
		[SerializeField] private RectTransform m_HandleRect;
		[SerializeField] private Direction m_Direction = Direction.LeftToRight;
		[SerializeField] private float m_MinValue = 0f;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private bool m_WholeNumbers = false;
		[SerializeField] protected float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; } }
		public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
		public Direction direction { get { return m_Direction; } set { m_Direction = value; } }

		public float minValue
		{
			get { return m_MinValue; }
			set
			{
				m_MinValue = value;
				Set(m_Value);
			}
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set
			{
				m_MaxValue = value;
				Set(m_Value);
			}
		}

		public bool wholeNumbers
		{
			get { return m_WholeNumbers; }
			set
			{
				m_WholeNumbers = value;
				Set(m_Value);
			}
		}

		/// <summary>Kept between minValue and maxValue, rounded when wholeNumbers; a change raises onValueChanged.</summary>
		public virtual float value
		{
			get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value); }
		}

		public float normalizedValue
		{
			get
			{
				if (Mathf.Approximately(minValue, maxValue))
				{
					return 0;
				}
				return Mathf.InverseLerp(minValue, maxValue, value);
			}
			set { this.value = Mathf.Lerp(minValue, maxValue, value); }
		}

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		private float stepSize => wholeNumbers ? 1 : (maxValue - minValue) * 0.1f;

		private Axis axis => (m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft) ? Axis.Horizontal : Axis.Vertical;

		private bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

		public virtual void SetValueWithoutNotify(float input)
		{
			Set(input, false);
		}

		private float ClampValue(float input)
		{
			float newValue = Mathf.Clamp(input, minValue, maxValue);
			if (wholeNumbers)
			{
				newValue = Mathf.Round(newValue);
			}
			return newValue;
		}

		protected virtual void Set(float input, bool sendCallback = true)
		{
			float newValue = ClampValue(input);
			if (m_Value == newValue)
			{
				return;
			}
			// Only the number changes here; Unity's slider also moves the fill and handle rects to
			// match before raising onValueChanged.
			m_Value = newValue;
			if (sendCallback)
			{
				m_OnValueChanged.Invoke(newValue);
			}
		}

		private bool MayDrag(PointerEventData eventData)
		{
			return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
		}

		/// <summary>Sets the value from where the pointer is along the rect the fill or handle moves in.</summary>
		private void UpdateDrag(PointerEventData eventData)
		{
			RectTransform clickRect = (m_HandleRect != null ? m_HandleRect.parent : m_FillRect != null ? m_FillRect.parent : null) as RectTransform;
			if (clickRect == null)
			{
				return;
			}
			Rect rect = clickRect.rect;
			// The pointer's screen position goes straight through InverseTransformPoint with no
			// camera. Unity instead maps it into the rect with ScreenPointToLocalPointInRectangle
			// and the press camera.
			Vector3 localCursor = clickRect.InverseTransformPoint(eventData.position);
			float length = axis == Axis.Horizontal ? rect.width : rect.height;
			if (length <= 0)
			{
				return;
			}
			float offset = axis == Axis.Horizontal ? localCursor.x - rect.x : localCursor.y - rect.y;
			float val = Mathf.Clamp01(offset / length);
			normalizedValue = reverseValue ? 1f - val : val;
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			if (!MayDrag(eventData))
			{
				return;
			}
			base.OnPointerDown(eventData);
			// Every accepted press moves the value to the pointer here. Unity leaves the value
			// alone when the press lands on the handle, and keeps that offset while dragging.
			UpdateDrag(eventData);
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!MayDrag(eventData))
			{
				return;
			}
			UpdateDrag(eventData);
		}

		/// <summary>Along the slider's axis a move steps the value, unless the navigation names a neighbour there.</summary>
		public override void OnMove(AxisEventData eventData)
		{
			if (!StepOnMove(eventData, axis == Axis.Horizontal, reverseValue, sign => Set(value + sign * stepSize)))
			{
				base.OnMove(eventData);
			}
		}

		public override Selectable FindSelectableOnLeft()
		{
			return navigation.mode == Navigation.Mode.Automatic && axis == Axis.Horizontal ? null : base.FindSelectableOnLeft();
		}

		public override Selectable FindSelectableOnRight()
		{
			return navigation.mode == Navigation.Mode.Automatic && axis == Axis.Horizontal ? null : base.FindSelectableOnRight();
		}

		public override Selectable FindSelectableOnUp()
		{
			return navigation.mode == Navigation.Mode.Automatic && axis == Axis.Vertical ? null : base.FindSelectableOnUp();
		}

		public override Selectable FindSelectableOnDown()
		{
			return navigation.mode == Navigation.Mode.Automatic && axis == Axis.Vertical ? null : base.FindSelectableOnDown();
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			eventData.useDragThreshold = false;
		}
	}
}
