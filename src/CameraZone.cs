using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// An area, given by its box, inside which the gameplay camera follows the zone's mode instead
	/// of the player. A zone at a stage exit names the stage the exit leads to.
	/// </summary>
	public class CameraZone : MonoBehaviour
	{
		public BoxCollider box;
		public CameraZoneMode cameraMode;

		/// <summary>
		/// Only while the player grinds.
		/// </summary>
		public bool onlyOnGrinds;

		public Transform fixedCameraPoint;
		public float fixedAngle;
		public float fixedAngleDistance = 5f;

		/// <summary>
		/// PLANE_LIMITED keeps the camera on a cylinder around the box instead of a plane.
		/// </summary>
		public bool cylinderPlaneLimited;

		/// <summary>
		/// Shown to the player on entering; empty shows nothing.
		/// </summary>
		public string showAreaName = "";

		internal bool attachedToStageExit;

		public Vector3 GetPlaneLimitNormal()
		{
			return box.transform.forward;
		}

		/// <summary>
		/// Half the box's depth along its normal, in world units.
		/// </summary>
		public float GetPlaneLimitExtent()
		{
			return box.size.z * box.transform.localScale.z * 0.5f;
		}

		public void SetCameraZoneStageLocalization(Stage stage)
		{
			showAreaName = Core.Instance.Localizer.GetStageName(stage);
		}
	}
}
