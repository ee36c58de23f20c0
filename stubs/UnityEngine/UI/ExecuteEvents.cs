// Stand-in for the Unity engine: ExecuteEvents, which sends an event to the handlers on an object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Execute gathers the handlers on an active object, which are components implementing the
	/// interface, with behaviours counted only while active and enabled. It calls the functor on
	/// each one and logs any exception rather than rethrowing it. The functors cast the event data
	/// and throw ArgumentException on a wrong type, which Execute then logs. ExecuteHierarchy and
	/// GetEventHandler climb the parent chain to the first object that has a handler.
	/// </summary>
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			T result = data as T;
			if (result == null)
			{
				throw new System.ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
			}
			return result;
		}

		public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, e) => h.OnPointerEnter(ValidateEventData<PointerEventData>(e));
		public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, e) => h.OnPointerExit(ValidateEventData<PointerEventData>(e));
		public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown(ValidateEventData<PointerEventData>(e));
		public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp(ValidateEventData<PointerEventData>(e));
		public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick(ValidateEventData<PointerEventData>(e));
		public static readonly EventFunction<IInitializePotentialDragHandler> initializePotentialDrag = (h, e) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(e));
		public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, e) => h.OnBeginDrag(ValidateEventData<PointerEventData>(e));
		public static readonly EventFunction<IDragHandler> dragHandler = (h, e) => h.OnDrag(ValidateEventData<PointerEventData>(e));
		public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, e) => h.OnEndDrag(ValidateEventData<PointerEventData>(e));
		public static readonly EventFunction<IScrollHandler> scrollHandler = (h, e) => h.OnScroll(ValidateEventData<PointerEventData>(e));
		public static readonly EventFunction<IUpdateSelectedHandler> updateSelectedHandler = (h, e) => h.OnUpdateSelected(e);
		public static readonly EventFunction<ISelectHandler> selectHandler = (h, e) => h.OnSelect(e);
		public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, e) => h.OnDeselect(e);
		public static readonly EventFunction<IMoveHandler> moveHandler = (h, e) => h.OnMove(ValidateEventData<AxisEventData>(e));
		public static readonly EventFunction<ISubmitHandler> submitHandler = (h, e) => h.OnSubmit(e);
		public static readonly EventFunction<ICancelHandler> cancelHandler = (h, e) => h.OnCancel(e);

		/// <summary>The components of an active object that take the event: enabled behaviours and other components implementing T.</summary>
		private static List<T> GetEventList<T>(GameObject go) where T : IEventSystemHandler
		{
			List<T> results = new List<T>();
			if (go == null || !go.activeInHierarchy)
			{
				return results;
			}
			foreach (Component component in go.GetComponents<Component>())
			{
				if (!(component is T handler))
				{
					continue;
				}
				Behaviour behaviour = component as Behaviour;
				if (behaviour == null || behaviour.isActiveAndEnabled)
				{
					results.Add(handler);
				}
			}
			return results;
		}

		/// <summary>Sends the event to each handler on the object; true when there was one.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = GetEventList<T>(target);
			foreach (T handler in handlers)
			{
				try
				{
					functor(handler, eventData);
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}

		/// <summary>Sends the event to the first object from the root upwards that takes it, and returns that object.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
			{
				if (Execute(t.gameObject, eventData, callbackFunction))
				{
					return t.gameObject;
				}
			}
			return null;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
		{
			return GetEventList<T>(go).Count > 0;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
			{
				if (CanHandleEvent<T>(t.gameObject))
				{
					return t.gameObject;
				}
			}
			return null;
		}
	}
}
