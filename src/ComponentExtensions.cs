/*
 * Shorthand extension that returns the RectTransform on a component's GameObject, or null when it
 * has none.
 */
using UnityEngine;

namespace Reptile
{
	public static class ComponentExtensions
	{
		public static RectTransform RectTransform(this Component component)
		{
			return component.GetComponent<RectTransform>();
		}
	}
}
