// Stand-in for the Unity engine: the event system's event data (BaseEventData, PointerEventData, AxisEventData).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Use marks an event as handled until Reset clears it. BaseEventData reads the selection from
	/// its EventSystem and sets it through that system. PointerEventData moves the previous
	/// pointerPress into lastPress whenever pointerPress changes to a different object.
	/// </summary>
	public enum MoveDirection
	{
		Left,
		Up,
		Right,
		Down,
		None
	}

	public abstract class AbstractEventData
	{
		protected bool m_Used;

		public virtual bool used => m_Used;

		public virtual void Reset()
		{
			m_Used = false;
		}

		public virtual void Use()
		{
			m_Used = true;
		}
	}

	public class BaseEventData : AbstractEventData
	{
		private readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}

		public BaseInputModule currentInputModule => m_EventSystem.currentInputModule;

		/// <summary>The event system's selection; setting it selects through the event system.</summary>
		public GameObject selectedObject
		{
			get { return m_EventSystem.currentSelectedGameObject; }
			set { m_EventSystem.SetSelectedGameObject(value, this); }
		}
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem)
		{
			moveVector = Vector2.zero;
			moveDir = MoveDirection.None;
		}

		public Vector2 moveVector { get; set; }
		public MoveDirection moveDir { get; set; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
			eligibleForClick = false;
			pointerId = -1;
			position = Vector2.zero;
			delta = Vector2.zero;
			pressPosition = Vector2.zero;
			clickTime = 0f;
			clickCount = 0;
			scrollDelta = Vector2.zero;
			useDragThreshold = true;
			dragging = false;
			button = InputButton.Left;
		}

		public List<GameObject> hovered = new List<GameObject>();

		public GameObject pointerEnter { get; set; }
		public GameObject lastPress { get; private set; }
		public GameObject rawPointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public bool eligibleForClick { get; set; }
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public float clickTime { get; set; }
		public int clickCount { get; set; }
		public Vector2 scrollDelta { get; set; }
		public bool useDragThreshold { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }

		private GameObject m_PointerPress;

		/// <summary>The object the press went to; the previous one is kept as lastPress.</summary>
		public GameObject pointerPress
		{
			get { return m_PointerPress; }
			set
			{
				if (m_PointerPress == value)
				{
					return;
				}
				lastPress = m_PointerPress;
				m_PointerPress = value;
			}
		}

		public bool IsPointerMoving()
		{
			return delta.sqrMagnitude > 0f;
		}

		public bool IsScrolling()
		{
			return scrollDelta.sqrMagnitude > 0f;
		}
	}
}
