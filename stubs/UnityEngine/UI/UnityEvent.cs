// Stand-in for the Unity engine: UnityEvent, UnityEvent<T...> and the UnityAction delegates.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>A listener set in the editor: a target object, the name of a method on it and, if set, the one argument the editor gives it.</summary>
	[Serializable]
	public class PersistentCall
	{
		[SerializeField] private Object m_Target;
		[SerializeField] private string m_MethodName;
		[SerializeField] private object m_Argument;

		public PersistentCall()
		{
		}

		public PersistentCall(Object target, string methodName)
		{
			m_Target = target;
			m_MethodName = methodName;
		}

		public PersistentCall(Object target, string methodName, object argument) : this(target, methodName)
		{
			m_Argument = argument;
		}

		public Object target => m_Target;
		public string methodName => m_MethodName;

		internal void Invoke(object[] args)
		{
			// Unity also skips a listener whose editor state is Off; this stub keeps no such
			// state, so every listener with a target and a method name runs.
			if (m_Target == null || string.IsNullOrEmpty(m_MethodName))
			{
				return;
			}
			if (m_Argument != null)
			{
				// The editor's argument replaces the event's own.
				args = new[] { m_Argument };
			}
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			// The method is found by name at call time, searching from the target's own type
			// upward, and the first one whose parameter count fits wins. Unity binds the method
			// from the listener's stored mode and exact argument type.
			for (Type type = m_Target.GetType(); type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(flags | BindingFlags.DeclaredOnly))
				{
					if (method.Name != m_MethodName)
					{
						continue;
					}
					ParameterInfo[] parameters = method.GetParameters();
					int count = parameters.Length;
					if (count == args.Length && (m_Argument == null || parameters[0].ParameterType.IsInstanceOfType(m_Argument)))
					{
						method.Invoke(m_Target, args);
						return;
					}
					if (count == 0)
					{
						method.Invoke(m_Target, null);
						return;
					}
				}
			}
		}
	}

	/// <summary>The listeners an event holds: the serialized ones first, then those added at run time.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		private readonly List<Delegate> m_Calls = new List<Delegate>();

		public int GetPersistentEventCount()
		{
			return m_PersistentCalls == null ? 0 : m_PersistentCalls.Count;
		}

		public Object GetPersistentTarget(int index)
		{
			return m_PersistentCalls[index].target;
		}

		public string GetPersistentMethodName(int index)
		{
			return m_PersistentCalls[index].methodName;
		}

		public void RemoveAllListeners()
		{
			m_Calls.Clear();
		}

		protected void AddCall(Delegate call)
		{
			if (call != null)
			{
				m_Calls.Add(call);
			}
		}

		protected void RemoveCall(Delegate call)
		{
			m_Calls.RemoveAll(c => c.Equals(call));
		}

		/// <summary>Calls every listener; listeners added or removed meanwhile take effect on the next call.</summary>
		protected void InvokeCalls(object[] args, Action<Delegate> invoke)
		{
			if (m_PersistentCalls != null)
			{
				foreach (PersistentCall call in m_PersistentCalls.ToArray())
				{
					call.Invoke(args);
				}
			}
			foreach (Delegate call in m_Calls.ToArray())
			{
				invoke(call);
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		private static readonly object[] NoArgs = new object[0];

		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke() { InvokeCalls(NoArgs, c => ((UnityAction)c)()); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0) { InvokeCalls(new object[] { arg0 }, c => ((UnityAction<T0>)c)(arg0)); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
		public void Invoke(T0 arg0, T1 arg1) { InvokeCalls(new object[] { arg0, arg1 }, c => ((UnityAction<T0, T1>)c)(arg0, arg1)); }
	}
}
