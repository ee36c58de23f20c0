using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Reptile
{
	/// <summary>
	/// Every list starts null and must be allocated before use.
	/// </summary>
	public class InstanceData 
	{
		public List<Matrix4x4[]> worldMatrix = null; // cache value for instancing
		public List<float[]> frameIndex = null; // cache value for instancing
		public List<float[]> preFrameIndex = null;
		public List<float[]> transitionProgress = null;
	}
}
