// Stand-in for Tayx.Graphy (the debug stats overlay): G_Singleton and GraphyManager; nothing is drawn.
using UnityEngine;

namespace Tayx.Graphy.Utils
{
	/// <summary>The one component of type T in the loaded scenes.</summary>
	public class G_Singleton<T> : MonoBehaviour where T : Component
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
					instance = FindObjectOfType<T>();
				return instance;
			}
		}
	}
}

namespace Tayx.Graphy
{
	public class GraphyManager : Utils.G_Singleton<GraphyManager>
	{
		/// <summary>The overlay presets ToggleModes steps through: full, text only, basic.</summary>
		private const int PresetCount = 3;

		private bool active = true;
		private int preset;

		public void ToggleActive()
		{
			active = !active;
		}

		public void ToggleModes()
		{
			preset = (preset + 1) % PresetCount;
		}
	}
}
