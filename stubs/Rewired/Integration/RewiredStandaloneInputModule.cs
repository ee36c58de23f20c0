// Stand-in for Rewired's Unity UI integration: the input modules that drive the event system from players' UI actions.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
	public enum PointerEventType
	{
		Mouse = 0,
		Touch = 1
	}

	public class PlayerPointerEventData : PointerEventData
	{
		public PlayerPointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public int playerId { get; set; }
		public int inputSourceIndex { get; set; }
		public PointerEventType sourceType { get; set; }
	}

	/// <summary>The pointer side: one event data per player, pointer and pointer type. Plain: there are no raycasts, so the pointer is over nothing.</summary>
	public abstract class RewiredPointerInputModule : BaseInputModule
	{
		private readonly Dictionary<(int, int, int), PlayerPointerEventData> pointerData = new Dictionary<(int, int, int), PlayerPointerEventData>();

		/// <summary>The pointer's event data, made if create is set; true when it was made now.</summary>
		protected bool GetPointerData(int playerId, int pointerIndex, int pointerTypeId, out PlayerPointerEventData data, bool create,
			PointerEventType pointerEventType)
		{
			if (pointerData.TryGetValue((playerId, pointerIndex, pointerTypeId), out data) || !create)
			{
				return false;
			}
			data = new PlayerPointerEventData(eventSystem)
			{
				playerId = playerId,
				inputSourceIndex = pointerIndex,
				pointerId = pointerTypeId,
				sourceType = pointerEventType
			};
			pointerData[(playerId, pointerIndex, pointerTypeId)] = data;
			return true;
		}
	}

	/// <summary>
	/// Sends move, submit and cancel to the selected object from the players' UI actions, while the
	/// event system sends navigation events. A held move repeats after a delay.
	/// </summary>
	public class RewiredStandaloneInputModule : RewiredPointerInputModule
	{
		private const float MoveDeadZone = 0.6f;

		[SerializeField] private int[] rewiredPlayerIds = { 0 };
		[SerializeField] private string m_HorizontalAxis = "UIHorizontal";
		[SerializeField] private string m_VerticalAxis = "UIVertical";
		[SerializeField] private string m_SubmitButton = "UISubmit";
		[SerializeField] private string m_CancelButton = "UICancel";
		[SerializeField] private float m_InputActionsPerSecond = 10f;
		[SerializeField] private float m_RepeatDelay = 0.5f;
		[SerializeField] private bool m_AllowMouseInput = true;
		[SerializeField] private bool m_AllowMouseInputIfTouchSupported = true;
		[SerializeField] private bool m_AllowTouchInput = true;

		private float nextMoveTime;
		private bool moving;

		public int[] RewiredPlayerIds
		{
			get { return rewiredPlayerIds; }
			set { rewiredPlayerIds = value; }
		}

		public string horizontalAxis
		{
			get { return m_HorizontalAxis; }
			set { m_HorizontalAxis = value; }
		}

		public string verticalAxis
		{
			get { return m_VerticalAxis; }
			set { m_VerticalAxis = value; }
		}

		public string submitButton
		{
			get { return m_SubmitButton; }
			set { m_SubmitButton = value; }
		}

		public string cancelButton
		{
			get { return m_CancelButton; }
			set { m_CancelButton = value; }
		}

		public bool allowMouseInput
		{
			get { return m_AllowMouseInput; }
			set { m_AllowMouseInput = value; }
		}

		public bool allowMouseInputIfTouchSupported
		{
			get { return m_AllowMouseInputIfTouchSupported; }
			set { m_AllowMouseInputIfTouchSupported = value; }
		}

		public bool allowTouchInput
		{
			get { return m_AllowTouchInput; }
			set { m_AllowTouchInput = value; }
		}

		/// <summary>
		/// Only selection, move, submit and cancel are handled. The mouse and touch flags are
		/// stored but never read, and no pointer events are sent, whereas Rewired's module also
		/// processes mouse and touch pointers.
		/// </summary>
		public override void Process()
		{
			if (!ReInput.isReady || !eventSystem.sendNavigationEvents)
			{
				return;
			}
			GameObject selected = eventSystem.currentSelectedGameObject;
			BaseEventData updateData = GetBaseEventData();
			if (selected != null && ExecuteEvents.Execute(selected, updateData, ExecuteEvents.updateSelectedHandler) && updateData.used)
			{
				return;
			}
			if (!SendMoveEventToSelectedObject())
			{
				SendSubmitEventToSelectedObject();
			}
		}

		private bool SendSubmitEventToSelectedObject()
		{
			GameObject selected = eventSystem.currentSelectedGameObject;
			if (selected == null)
			{
				return false;
			}
			BaseEventData data = GetBaseEventData();
			foreach (Player player in Players())
			{
				if (player.GetButtonDown(m_SubmitButton))
				{
					ExecuteEvents.Execute(selected, data, ExecuteEvents.submitHandler);
				}
				if (player.GetButtonDown(m_CancelButton))
				{
					ExecuteEvents.Execute(selected, data, ExecuteEvents.cancelHandler);
				}
			}
			return data.used;
		}

		/// <summary>A fresh push moves at once; held, it moves again after the repeat delay, then at the repeat rate.</summary>
		private bool SendMoveEventToSelectedObject()
		{
			Vector2 movement = Vector2.zero;
			bool fresh = false;
			foreach (Player player in Players())
			{
				movement.x += Axis(player, m_HorizontalAxis, ref fresh);
				movement.y += Axis(player, m_VerticalAxis, ref fresh);
			}
			if (Mathf.Abs(movement.x) < MoveDeadZone && Mathf.Abs(movement.y) < MoveDeadZone)
			{
				moving = false;
				return false;
			}
			float now = Time.unscaledTime;
			if (!fresh && moving && now < nextMoveTime)
			{
				return false;
			}
			nextMoveTime = now + (fresh || !moving ? m_RepeatDelay : 1f / m_InputActionsPerSecond);
			moving = true;
			AxisEventData data = GetAxisEventData(movement.x, movement.y, MoveDeadZone);
			if (data.moveDir != MoveDirection.None && eventSystem.currentSelectedGameObject != null)
			{
				ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
			}
			return data.used;
		}

		private static float Axis(Player player, string actionName, ref bool fresh)
		{
			InputAction action = ReInput.mapping.GetAction(actionName);
			if (action == null)
			{
				return 0f;
			}
			float value = player.GetAxis(action.id);
			fresh |= value != 0f && player.GetAxisPrev(action.id) == 0f;
			return value;
		}

		private IEnumerable<Player> Players()
		{
			foreach (int id in rewiredPlayerIds)
			{
				Player player = ReInput.players.GetPlayer(id);
				if (player != null)
				{
					yield return player;
				}
			}
		}
	}
}
