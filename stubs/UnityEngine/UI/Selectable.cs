// Stand-in for the Unity engine: Selectable, the base of the UI controls that take focus and navigation.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
		IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed,
			Selected,
			Disabled
		}

		/// <summary>The enabled selectables, in the order they were enabled.</summary>
		private static readonly List<Selectable> s_Selectables = new List<Selectable>();

		[SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] private Graphic m_TargetGraphic;
		[SerializeField] private bool m_Interactable = true;

		public static Selectable[] allSelectablesArray => s_Selectables.ToArray();

		public static int allSelectableCount => s_Selectables.Count;

		public Navigation navigation
		{
			get { return m_Navigation; }
			set
			{
				if (m_Navigation.Equals(value))
				{
					return;
				}
				m_Navigation = value;
				OnSetProperty();
			}
		}

		public Graphic targetGraphic
		{
			get { return m_TargetGraphic; }
			set
			{
				if (m_TargetGraphic == value)
				{
					return;
				}
				m_TargetGraphic = value;
				OnSetProperty();
			}
		}

		public Image image
		{
			get { return m_TargetGraphic as Image; }
			set { targetGraphic = value; }
		}

		/// <summary>Turning it off drops the event system's selection when this object holds it.</summary>
		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value)
				{
					return;
				}
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				{
					EventSystem.current.SetSelectedGameObject(null);
				}
				OnSetProperty();
			}
		}

		private bool isPointerInside { get; set; }
		private bool isPointerDown { get; set; }
		private bool hasSelection { get; set; }

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable())
				{
					return SelectionState.Disabled;
				}
				if (isPointerDown)
				{
					return SelectionState.Pressed;
				}
				if (hasSelection)
				{
					return SelectionState.Selected;
				}
				if (isPointerInside)
				{
					return SelectionState.Highlighted;
				}
				return SelectionState.Normal;
			}
		}

		protected override void Awake()
		{
			if (m_TargetGraphic == null)
			{
				m_TargetGraphic = GetComponent<Graphic>();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_Selectables.Add(this);
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
			{
				hasSelection = true;
			}
			isPointerDown = false;
			DoStateTransition(currentSelectionState, true);
		}

		protected override void OnDisable()
		{
			// List.Remove keeps the others in enable order, but Unity moves the last selectable
			// into the freed slot. Its order can therefore differ, and so can which of two equal
			// scores FindSelectable keeps.
			s_Selectables.Remove(this);
			InstantClearState();
			base.OnDisable();
		}

		/// <summary>Interactable when set so and no enabled CanvasGroup above it (up to one ignoring its parents) forbids it.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			// Walked afresh on every call; Unity keeps the groups' verdict cached and refreshes it
			// when a CanvasGroup or the parent chain changes.
			for (Transform t = transform; t != null; t = t.parent)
			{
				bool ignoreParents = false;
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (group.enabled && !group.interactable)
					{
						return false;
					}
					// Every group on this object is checked before stopping. Unity returns true at
					// the first group that ignores its parents, so a non-interactable group after
					// it on the same object goes unseen there.
					ignoreParents |= group.ignoreParentGroups;
				}
				if (ignoreParents)
				{
					break;
				}
			}
			return true;
		}

		private void OnSetProperty()
		{
			DoStateTransition(currentSelectionState, false);
		}

		/// <summary>
		/// Only the flags are reset; Unity's version also snaps the colour tint, sprite or
		/// animation trigger back to normal at once.
		/// </summary>
		protected virtual void InstantClearState()
		{
			isPointerInside = false;
			isPointerDown = false;
			hasSelection = false;
		}

		/// <summary>Shows the state; the stand-in draws nothing, so the state is what currentSelectionState reports.</summary>
		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
		}

		protected bool IsHighlighted()
		{
			return IsActive() && IsInteractable() && isPointerInside && !isPointerDown && !hasSelection;
		}

		protected bool IsPressed()
		{
			return IsActive() && IsInteractable() && isPointerDown;
		}

		private void EvaluateAndTransitionToSelectionState()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			DoStateTransition(currentSelectionState, false);
		}

		/// <summary>The best interactable selectable in a world direction: the most in line and nearest, from this rect's edge to the others' centres.</summary>
		public Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
			Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, localDir));
			bool wantsWrapAround = m_Navigation.wrapAround
				&& (m_Navigation.mode == Navigation.Mode.Vertical || m_Navigation.mode == Navigation.Mode.Horizontal);
			float maxScore = float.NegativeInfinity;
			float maxFurthestScore = float.NegativeInfinity;
			Selectable bestPick = null;
			Selectable bestFurthestPick = null;
			foreach (Selectable sel in s_Selectables)
			{
				if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None)
				{
					continue;
				}
				RectTransform selRect = sel.transform as RectTransform;
				Vector3 selCenter = selRect != null ? (Vector3)RectCenter(selRect.rect) : Vector3.zero;
				Vector3 myVector = sel.transform.TransformPoint(selCenter) - pos;
				float dot = Vector3.Dot(dir, myVector);
				if (wantsWrapAround && dot < 0)
				{
					float furthestScore = -dot * myVector.sqrMagnitude;
					if (furthestScore > maxFurthestScore)
					{
						maxFurthestScore = furthestScore;
						bestFurthestPick = sel;
					}
					continue;
				}
				if (dot <= 0)
				{
					continue;
				}
				float score = dot / myVector.sqrMagnitude;
				if (score > maxScore)
				{
					maxScore = score;
					bestPick = sel;
				}
			}
			if (wantsWrapAround && bestPick == null)
			{
				return bestFurthestPick;
			}
			return bestPick;
		}

		private static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
		{
			if (rect == null)
			{
				return Vector3.zero;
			}
			if (dir != Vector2.zero)
			{
				dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
			}
			Rect r = rect.rect;
			return RectCenter(r) + new Vector2(r.width * dir.x * 0.5f, r.height * dir.y * 0.5f);
		}

		private static Vector2 RectCenter(Rect r)
		{
			return new Vector2(r.x + r.width * 0.5f, r.y + r.height * 0.5f);
		}

		private Selectable FindSelectableOn(Selectable explicitPick, Navigation.Mode axis, Vector3 dir)
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit)
			{
				return explicitPick;
			}
			if ((m_Navigation.mode & axis) != 0)
			{
				return FindSelectable(transform.rotation * dir);
			}
			return null;
		}

		public virtual Selectable FindSelectableOnLeft()
		{
			return FindSelectableOn(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
		}

		public virtual Selectable FindSelectableOnRight()
		{
			return FindSelectableOn(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
		}

		public virtual Selectable FindSelectableOnUp()
		{
			return FindSelectableOn(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
		}

		public virtual Selectable FindSelectableOnDown()
		{
			return FindSelectableOn(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);
		}

		private void Navigate(AxisEventData eventData, Selectable sel)
		{
			if (sel != null && sel.IsActive())
			{
				eventData.selectedObject = sel.gameObject;
			}
		}

		/// <summary>Moves the selection to the neighbour in the event's direction.</summary>
		public virtual void OnMove(AxisEventData eventData)
		{
			switch (eventData.moveDir)
			{
				case MoveDirection.Right:
					Navigate(eventData, FindSelectableOnRight());
					break;
				case MoveDirection.Up:
					Navigate(eventData, FindSelectableOnUp());
					break;
				case MoveDirection.Left:
					Navigate(eventData, FindSelectableOnLeft());
					break;
				case MoveDirection.Down:
					Navigate(eventData, FindSelectableOnDown());
					break;
			}
		}

		/// <summary>
		/// For the controls that step a value along one axis (Slider, Scrollbar): a move along that axis with no
		/// neighbour there calls step with +1 or -1 (reversed when asked) and returns true.
		/// </summary>
		internal bool StepOnMove(AxisEventData eventData, bool horizontal, bool reverse, System.Action<float> step)
		{
			if (!IsActive() || !IsInteractable())
			{
				return false;
			}
			bool alongAxis = eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Right ? horizontal
				: eventData.moveDir != MoveDirection.None && !horizontal;
			if (!alongAxis)
			{
				return false;
			}
			Selectable neighbour;
			float sign;
			switch (eventData.moveDir)
			{
				case MoveDirection.Left:
					neighbour = FindSelectableOnLeft();
					sign = -1f;
					break;
				case MoveDirection.Right:
					neighbour = FindSelectableOnRight();
					sign = 1f;
					break;
				case MoveDirection.Up:
					neighbour = FindSelectableOnUp();
					sign = 1f;
					break;
				default:
					neighbour = FindSelectableOnDown();
					sign = -1f;
					break;
			}
			if (neighbour != null)
			{
				return false;
			}
			step(reverse ? -sign : sign);
			return true;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			}
			isPointerDown = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			isPointerDown = false;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			isPointerInside = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			isPointerInside = false;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			hasSelection = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			hasSelection = false;
			EvaluateAndTransitionToSelectionState();
		}

		/// <summary>Makes this object the event system's selection.</summary>
		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting)
			{
				return;
			}
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}
}
