// Plain stand-in for Steam (Steamworks.NET): Callback<T>, CallResult<T> and the queue SteamAPI.RunCallbacks empties.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	/// <summary>A handler for every posted callback of type T, called from SteamAPI.RunCallbacks.</summary>
	public sealed class Callback<T> : CallbackDispatcher.ICallback where T : struct
	{
		public delegate void DispatchDelegate(T param);

		private readonly DispatchDelegate func;

		private Callback(DispatchDelegate func)
		{
			this.func = func;
		}

		/// <summary>
		/// Unlike Steamworks.NET's Callback&lt;T&gt;, this one has no Unregister or Dispose, so a
		/// handler created here gets every posted callback of its type until
		/// CallbackDispatcher.Clear runs.
		/// </summary>
		public static Callback<T> Create(DispatchDelegate func)
		{
			var callback = new Callback<T>(func);
			CallbackDispatcher.Register(typeof(T), callback);
			return callback;
		}

		void CallbackDispatcher.ICallback.Dispatch(object param, bool ioFailure)
		{
			func((T)param);
		}
	}

	/// <summary>The handler for the result of one asynchronous call, called from SteamAPI.RunCallbacks.</summary>
	public sealed class CallResult<T> : CallbackDispatcher.ICallback where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate func;
		private SteamAPICall_t call;

		private CallResult(APIDispatchDelegate func)
		{
			this.func = func;
		}

		/// <summary>
		/// Unlike Steamworks.NET's CallResult&lt;T&gt;, this one has no Cancel, IsActive or
		/// Dispose; passing a call handle of 0 to Set ends the current wait and starts no new one.
		/// </summary>
		public static CallResult<T> Create(APIDispatchDelegate func = null)
		{
			return new CallResult<T>(func);
		}

		/// <summary>Waits for the result of hAPICall instead of any earlier call.</summary>
		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
				this.func = func;
			CallbackDispatcher.Await(call, hAPICall, this);
			call = hAPICall;
		}

		void CallbackDispatcher.ICallback.Dispatch(object param, bool ioFailure)
		{
			func?.Invoke((T)param, ioFailure);
		}
	}

	/// <summary>Posted callbacks and finished call results, kept until SteamAPI.RunCallbacks hands them over.</summary>
	internal static class CallbackDispatcher
	{
		internal interface ICallback
		{
			void Dispatch(object param, bool ioFailure);
		}

		private static readonly object sync = new object();
		private static readonly Dictionary<Type, List<ICallback>> callbacks = new Dictionary<Type, List<ICallback>>();
		private static readonly Queue<object> posted = new Queue<object>();
		private static readonly Dictionary<ulong, KeyValuePair<object, bool>> results = new Dictionary<ulong, KeyValuePair<object, bool>>();
		private static readonly Dictionary<ulong, ICallback> waiting = new Dictionary<ulong, ICallback>();
		private static ulong lastCall;

		internal static void Register(Type type, ICallback callback)
		{
			lock (sync)
			{
				if (!callbacks.TryGetValue(type, out var list))
					callbacks[type] = list = new List<ICallback>();
				list.Add(callback);
			}
		}

		internal static void Await(SteamAPICall_t previous, SteamAPICall_t call, ICallback callResult)
		{
			lock (sync)
			{
				waiting.Remove(previous.m_SteamAPICall);
				if (call.m_SteamAPICall != 0)
					waiting[call.m_SteamAPICall] = callResult;
			}
		}

		internal static void Post(object param)
		{
			lock (sync)
				posted.Enqueue(param);
		}

		/// <summary>Starts an asynchronous call whose result is already known; it is delivered by the next RunCallbacks.</summary>
		internal static SteamAPICall_t Complete(object result, bool ioFailure)
		{
			lock (sync)
			{
				var call = new SteamAPICall_t(++lastCall);
				results[call.m_SteamAPICall] = new KeyValuePair<object, bool>(result, ioFailure);
				return call;
			}
		}

		internal static void Run()
		{
			var deliveries = new List<KeyValuePair<ICallback, KeyValuePair<object, bool>>>();
			lock (sync)
			{
				while (posted.Count > 0)
				{
					object param = posted.Dequeue();
					if (callbacks.TryGetValue(param.GetType(), out var list))
						foreach (var callback in list)
							deliveries.Add(new KeyValuePair<ICallback, KeyValuePair<object, bool>>(callback, new KeyValuePair<object, bool>(param, false)));
				}
				foreach (var entry in new List<KeyValuePair<ulong, ICallback>>(waiting))
				{
					if (!results.TryGetValue(entry.Key, out var result))
						continue;
					results.Remove(entry.Key);
					waiting.Remove(entry.Key);
					deliveries.Add(new KeyValuePair<ICallback, KeyValuePair<object, bool>>(entry.Value, result));
				}
			}
			foreach (var delivery in deliveries)
			{
				try
				{
					delivery.Key.Dispatch(delivery.Value.Key, delivery.Value.Value);
				}
				catch (Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}
		}

		internal static void Clear()
		{
			lock (sync)
			{
				callbacks.Clear();
				posted.Clear();
				results.Clear();
				waiting.Clear();
			}
		}
	}
}
