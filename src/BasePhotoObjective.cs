/*
 * Decides whether a photo from the phone camera captured this object. While enabled, it listens to
 * Phone.AppCamera.OnTakenPhoto, and each photo must pass a chain of checks. It needs a usable
 * collider or renderer, a camera distance between minDistance and maxDistance, and at least one of
 * four test points inside the camera viewport. Only when all pass does it start the subclass's
 * HandlePhotoSucces coroutine. Bounds come from the collider while one is assigned and enabled,
 * and from the renderer otherwise.
 */
using System.Collections;
using UnityEngine;

namespace Reptile
{
    public abstract class BasePhotoObjective : MonoBehaviour
    {
        /// <summary>
        /// Cached in Awake and read by OnTakenPhoto for the distance check, so Awake must have run
        /// before a photo arrives.
        /// </summary>
        private Transform photoObjectiveTransform;

        [Tooltip("Assign this or the collider that is responsible for detecting photos taken for this photo objective, otherwise it will not work.")]
        [SerializeField] private Renderer photoObjectiveRenderer;
        [Tooltip("Assign this or the renderer that is responsible for detecting photos taken for this photo objective, otherwise it will not work.")]
        [SerializeField] private Collider photoObjectiveCollider;
        [Tooltip("The minimum distance from where a photo can be taken of this objective.")]
        [SerializeField] private float minDistance;
        [Tooltip("The maximum distance from where a photo can be taken of this objective.")]
        [SerializeField] private float maxDistance = 22;
        /// <summary>
        /// With extents.y of 2 and the default 0.1, the upper and lower test points sit 1.8 above
        /// and below the bounds center. A value of 0 puts them on the top and bottom faces, and 1
        /// collapses them onto the center.
        /// </summary>
        [Tooltip("A scale from 0 to 1, where 0 is the top of the object and 1 is the middle of the object.")]
        [Range(0, 1)]
        [SerializeField] private float topOfObjectAdjustmentFactor = 0.1f;
        /// <summary>
        /// ValidateObjectiveBounds clears this once the collider is missing or disabled. Only Awake
        /// and InitPhotoObjective set it again, so later photos keep using the renderer even if the
        /// collider is re-enabled.
        /// </summary>
        private bool hasCollider = false;

        /// <summary>
        /// Either argument may be null. hasCollider is only raised here, never lowered; a stale
        /// true value is cleared by the next photo's validation.
        /// </summary>
        public void InitPhotoObjective(Collider collider, Renderer renderer)
        {
            this.photoObjectiveCollider = collider;
            this.photoObjectiveRenderer = renderer;

            if (this.photoObjectiveCollider != null) {
                this.hasCollider = true;
            }
        }

        protected virtual void Awake()
        {
            this.photoObjectiveTransform = this.transform;
            // Clamping keeps a negative setting from becoming a positive lower bound once squared;
            // for example, -5 would otherwise require 25 squared units.
            this.minDistance = Mathf.Max(minDistance, 0);

            if (this.photoObjectiveCollider != null) {
                this.hasCollider = true;
            }
        }

        protected void OnEnable()
        {
            // OnDisable and OnDestroy both remove this handler; removing a handler that is not
            // subscribed leaves the event unchanged.
            Phone.AppCamera.OnTakenPhoto += OnTakenPhoto;
        }

        protected void OnDisable()
        {
            Phone.AppCamera.OnTakenPhoto -= OnTakenPhoto;
        }

        protected void OnDestroy()
        {
            Phone.AppCamera.OnTakenPhoto -= OnTakenPhoto;
        }

        private void OnTakenPhoto(Camera photoCamera)
        {
            if (!ValidateObjectiveBounds()) {
                return;
            }
            
            Vector3 cameraPosition = photoCamera.transform.position;
            // Squared distances avoid a square root. A camera 10 units away gives 100, which
            // passes the default maximum of 22 (484) and the default minimum of 0.
            float sqrMagnitudeBetweenObjectAndCamera = (this.photoObjectiveTransform.position - cameraPosition).sqrMagnitude;

            if (!IsWithinRange(sqrMagnitudeBetweenObjectAndCamera)) {
                return;
            }

            Bounds bounds = GetObjectiveBounds();
            // The test points are built only after the cheaper validity and distance checks have
            // passed.
            Vector3[] objectTestPositions = CreateObjectTestPositions(cameraPosition, bounds);

            if (!IsInCameraViewport(photoCamera, objectTestPositions)) {
                return;
            }

            StartCoroutine(HandlePhotoSucces());
        }

        private bool ValidateObjectiveBounds()
        {
            if (photoObjectiveCollider == null || !photoObjectiveCollider.enabled) {
                hasCollider = false;
            }

            if (!hasCollider) {
                if (this.photoObjectiveRenderer == null || !photoObjectiveRenderer.enabled) {
                    return false;
                }
            }

            return true;
        }

        private bool IsWithinRange(float distanceSqrd)
        {
            float maxDistanceSqrd = maxDistance * maxDistance;
            float minDistanceSqrd = minDistance * minDistance;

            // Both limits are inclusive, so a camera exactly at minDistance or maxDistance still
            // counts.
            return distanceSqrd >= minDistanceSqrd && distanceSqrd <= maxDistanceSqrd;
        }

        private Bounds GetObjectiveBounds()
        {
            if (hasCollider) {
                return photoObjectiveCollider.bounds;
            } else {
                return photoObjectiveRenderer.bounds;
            }
        }

        private Vector3[] CreateObjectTestPositions(Vector3 cameraPosition, Bounds photoObjectiveBounds)
        {
            float inverseTopOfObjectAdjustment = 1f - topOfObjectAdjustmentFactor;

            // The four points are the center, the adjusted upper point, the adjusted lower point,
            // and the point on the bounds nearest the camera (the camera position itself when it
            // is inside the bounds).
            return new Vector3[] {
                photoObjectiveBounds.center,
                photoObjectiveBounds.center + new Vector3(0f, photoObjectiveBounds.extents.y * inverseTopOfObjectAdjustment),
                photoObjectiveBounds.center - new Vector3(0f, photoObjectiveBounds.extents.y * inverseTopOfObjectAdjustment),
                photoObjectiveBounds.ClosestPoint(cameraPosition)
            };
        }

        private bool IsInCameraViewport(Camera camera, Vector3[] objectTestPositions)
        {
            // One visible point is enough to count the object as in frame; the loop stops at the
            // first hit.
            for (int i = 0; i < objectTestPositions.Length; i++)
            {
                if (IsWithinViewportBounds(camera, objectTestPositions[i])) {
                    return true;
                }
            }

            return false;
        }

        private bool IsWithinViewportBounds(Camera camera, Vector3 position)
        {
            // Viewport x and y run from 0 to 1 across the visible frame, and z is the depth along
            // the camera's view, negative behind it.
            Vector3 viewportPoint = camera.WorldToViewportPoint(position);

            // is object behind viewport?
            if (viewportPoint.z < 0f) { return false; }

            // is object in viewport?
            return (viewportPoint.x >= 0f) && (viewportPoint.x < 1f) && (viewportPoint.y >= 0f) && (viewportPoint.y < 1f);
        }

        /// <summary>
        /// Started as a coroutine for each qualifying photo, so several photos in quick succession
        /// run overlapping coroutines.
        /// </summary>
        protected abstract IEnumerator HandlePhotoSucces();
    }
}
