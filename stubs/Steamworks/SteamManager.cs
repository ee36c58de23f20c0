// Plain stand-in for Steam (Steamworks.NET): SteamManager, the component that starts Steam and pumps its callbacks each frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	private static volatile bool initialized;
	private static SteamManager instance;

	public static bool Initialized => initialized;

	public void Initialize()
	{
		if (initialized && instance != null)
			return;
		// The manager that started Steam is gone without OnDestroy (the engine's world was reset): start afresh.
		if (initialized)
			SteamAPI.Shutdown();
		instance = this;
		initialized = SteamAPI.Init();
		if (!initialized)
			Debug.LogError("SteamAPI.Init() failed.");
	}

	private void Update()
	{
		if (initialized && instance == this)
			SteamAPI.RunCallbacks();
	}

	private void OnDestroy()
	{
		if (instance != this)
			return;
		instance = null;
		if (initialized)
			SteamAPI.Shutdown();
		initialized = false;
	}
}
