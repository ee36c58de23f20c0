/*
 * Serializable UnityEvent carrying a graffiti spot and its new state.
 */
using System;
using UnityEngine.Events;

namespace Reptile
{
	[Serializable]
	public class OnGSpotStateChanged : UnityEvent<GraffitiSpotFinisher, GraffitiState>
	{
	}
}
