/*
 * Spins an object at a fixed degrees-per-second rate on Core's fixed update, in world or local
 * space. An object with its own Renderer subscribes only while visible. One without subscribes at
 * start and rotates only when some child renderer is visible. With a rigidbody, rotation builds up
 * on a separate reference transform and is applied through MoveRotation.
 */
using UnityEngine;

namespace Reptile
{
	public class RotateObject : MonoBehaviour
	{
		[SerializeField]
		private Space rotationSpace;

		[SerializeField]
		private Vector3 rotateVelocity;

		private Transform referenceTransform;

		private Transform myTransform;

		private Rigidbody body;

		private Renderer[] renderers;

		private bool updateRendererVisibility;

		private void Start()
		{
			DetermineUpdateMethod();
			body = GetComponent<Rigidbody>();
			if (body == null)
			{
				body = GetComponentInChildren<Rigidbody>();
			}
			if (body != null)
			{
				// The reference copies the starting pose under the same parent, so rotation
				// accumulates there and the body is driven to match it.
				referenceTransform = new GameObject("rotationObjectReference " + base.gameObject.name).transform;
				referenceTransform.parent = base.transform.parent;
				referenceTransform.SetPositionAndRotation(base.transform.position, base.transform.rotation);
			}
			myTransform = base.transform;
		}

		private void OnEnable()
		{
			// On first enable Start has not run, so the flag is false and DetermineUpdateMethod
			// subscribes instead; later re-enables subscribe here.
			if (updateRendererVisibility)
			{
				Core.OnFixedUpdate += UpdateRendererVisibility;
			}
		}

		private void OnDisable()
		{
			if (updateRendererVisibility)
			{
				Core.OnFixedUpdate -= UpdateRendererVisibility;
			}
			else
			{
				Core.OnFixedUpdate -= UpdateRotateObject;
			}
		}

		private void OnDestroy()
		{
			if (updateRendererVisibility)
			{
				Core.OnFixedUpdate -= UpdateRendererVisibility;
			}
			else
			{
				Core.OnFixedUpdate -= UpdateRotateObject;
			}
		}

		private void OnBecameInvisible()
		{
			// Skips these callbacks outside play mode.
			if (Application.isPlaying && !updateRendererVisibility)
			{
				Core.OnFixedUpdate -= UpdateRotateObject;
			}
		}

		private void OnBecameVisible()
		{
			if (Application.isPlaying && !updateRendererVisibility)
			{
				Core.OnFixedUpdate += UpdateRotateObject;
			}
		}

		private void UpdateRotateObject()
		{
			// A destroyed body also fails this test and falls back to the transform path.
			if ((bool)body)
			{
				referenceTransform.Rotate(rotateVelocity * Core.dt, rotationSpace);
				body.MoveRotation(referenceTransform.rotation);
			}
			else
			{
				myTransform.Rotate(rotateVelocity * Core.dt, rotationSpace);
			}
		}

		private void UpdateRendererVisibility()
		{
			if (DetermineRendererVisibility())
			{
				UpdateRotateObject();
			}
		}

		private void DetermineUpdateMethod()
		{
			// Only this object's own Renderer is checked, since the visibility callbacks come from
			// it.
			if (GetComponent<Renderer>() == null)
			{
				Core.OnFixedUpdate += UpdateRendererVisibility;
				updateRendererVisibility = true;
				renderers = GetComponentsInChildren<Renderer>();
			}
		}

		private bool DetermineRendererVisibility()
		{
			// An empty array returns false, so an object with no renderers never rotates.
			for (int i = 0; i < renderers.Length; i++)
			{
				if (renderers[i].isVisible)
				{
					return true;
				}
			}
			return false;
		}
	}
}
