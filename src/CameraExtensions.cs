/*
 * Adds a camera extension that returns the six frustum planes computed by Unity's GeometryUtility.
 */
using UnityEngine;

namespace Reptile
{
	public static class CameraExtensions
	{
		public static Plane[] CalculateCameraFrustumPlanes(this Camera camera)
		{
			return GeometryUtility.CalculateFrustumPlanes(camera);
		}
	}
}
