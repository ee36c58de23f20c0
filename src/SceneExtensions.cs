/*
 * Collects every component of type T under a single scene's root objects into a new list,
 * optionally including inactive ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reptile
{
	public static class SceneExtensions
	{
		public static List<T> FindObjectsOfType<T>(this Scene scene, bool includeInactive)
		{
			List<T> list = new List<T>();
			foreach (GameObject gameObject in scene.GetRootGameObjects())
			{
				// GetComponentsInChildren also checks the root itself, so results are grouped root
				// by root in root order.
				list.AddRange(gameObject.GetComponentsInChildren<T>(includeInactive));
			}
			return list;
		}
	}
}
