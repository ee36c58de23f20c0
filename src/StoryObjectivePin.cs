using UnityEngine;

namespace Reptile
{
    /// <summary>
    /// A story pin that sits on its objective while that point is inside the map camera's view.
    /// Otherwise it clamps toward the view edge with a separate graphic.
    /// </summary>
    public class StoryObjectivePin : MapPin
    {
        #region fields
        
        private const float SWITCH_DELAY = 0.1f;

        private float m_SwitchTimer = 0;
        
        private PosState m_CurrentState;
        
        // The location of the pin in the map
        [SerializeField] private Vector3 m_PinLocation;

        [SerializeField] private GameObject inViewGraphic;
        [SerializeField] private GameObject outOfViewGraphic;

        private Plane[] frustumPlanes;
        private float currentFrustumOffset;
        
        private float[] frustumOffsets = new float[4];
        private Vector3 closestFrustumPoint = Vector3.zero;
        
        private float distanceToPlane = Mathf.Infinity;

        private enum PosState
        {
            clamped,
            onLocation
        }
        #endregion


        #region Main loop methods
        
        public override void Awake()
        {
            base.Awake();
            
            frustumPlanes = new Plane[6];
        }

        public void OnDestroy()
        {
            frustumPlanes = null;
        }

        /// <summary>
        /// Stores the objective position as the pin location
        /// </summary>
        public override void SetLocation()
        {
            // Only stores the location. RelativeUpdate or ClampedUpdate moves the transform each
            // update.
            m_PinLocation = objectiveTransform.position;
        }

        public override void OnPinEnable()
        {
            // Sets the state directly and skips the switch delay. The in-view and out-of-view
            // graphics are set to match that state.
            m_CurrentState =  IsWithinFrustrum(m_mapController.transform.TransformPoint(m_PinLocation)) ? PosState.onLocation : PosState.clamped;
            inViewGraphic.SetActive(m_CurrentState == PosState.onLocation);
            outOfViewGraphic.SetActive(m_CurrentState == PosState.clamped);
        }

        public override void PinUpdate()
        {
            if(m_ObjectiveObject == null) return;

            if (!m_ObjectiveObject.activeSelf)
            {
                return;
            }
            
            PosState newState = IsWithinFrustrum(m_mapController.transform.TransformPoint(m_PinLocation))
                ? PosState.onLocation
                : PosState.clamped;

            switch (newState)
            {
                case PosState.clamped:
                    if (m_CurrentState != PosState.clamped)
                    {
                        // m_SwitchTimer is never reset on a switch, so it acts as hysteresis. It
                        // must climb to 0.1 before the pin clamps, then count back down to 0
                        // before it returns. At 60 fps that is about 6 frames each way.
                        m_SwitchTimer += Time.deltaTime;
                        if (m_SwitchTimer >= SWITCH_DELAY)
                        {
                            m_CurrentState = PosState.clamped;
                            inViewGraphic.SetActive(false);
                            outOfViewGraphic.SetActive(true);
                        }
                    }
                    break;

                case PosState.onLocation:
                    if (m_CurrentState != PosState.onLocation)
                    {
                        m_SwitchTimer -= Time.deltaTime;
                        if (m_SwitchTimer <= 0)
                        {
                            m_CurrentState = PosState.onLocation;
                            inViewGraphic.SetActive(true);
                            outOfViewGraphic.SetActive(false);
                        }
                    }

                    break;
            }

            // ClampedUpdate relies on closestFrustumPoint and currentFrustumOffset, which the
            // IsWithinFrustrum call above sets in the same update.
            switch (m_CurrentState)
            {
                case PosState.clamped:
                    ClampedUpdate();
                    break;
                
                case PosState.onLocation:
                    RelativeUpdate();
                    break;
            }

            base.PinUpdate();
        }

        #endregion

        #region custom methods

        /// <summary>
        /// The Update for when the pin is within frustum
        /// </summary>
        protected virtual void RelativeUpdate()
        {
            // At 60 fps the factor is about 0.17, so the pin closes roughly a sixth of the gap
            // each frame. A frame of 0.1 s or longer makes Lerp clamp, and the pin snaps to its
            // location.
            transform.localPosition = Vector3.Lerp(transform.localPosition, m_PinLocation, 10 * Time.deltaTime);
        }

        /// <summary>
        /// The Update for when the pin is outside of frustum
        /// </summary>
        protected virtual void ClampedUpdate()
        {
            // Get the local position of the closest point on the frustrum
            Vector3 closestPoint = m_mapController.transform.InverseTransformPoint(closestFrustumPoint);
            
            // Get the vector from the player to the pin
            Vector3 playerToPin = m_mapController.PlayerPosition - m_PinLocation;
            
            // Get the vector from pin to near point of frustrum
            Vector3 pinToClosest = closestPoint - m_PinLocation;
            
            // Get angle from inverse playerToPin to near point to pin vector
            float alpha = Vector3.Angle(playerToPin, pinToClosest);
            
            // Find magnitude of playerToPin - uses cosine ratio
            float playerToPinMagnitude = pinToClosest.magnitude / Mathf.Cos(alpha * Mathf.Deg2Rad);

            // If pinToClosest has length 3 and alpha is 60°, the length is 3 / 0.5 = 6 along the
            // player-to-pin line, before the frustum offset is added.
            Vector3 clampDirection = playerToPin.normalized * (playerToPinMagnitude + currentFrustumOffset);
            
            // Set the position to be a certain length from pinLocation along vector playerPosition-pinLocation
            transform.localPosition = m_PinLocation + clampDirection;

            // LookRotation needs a non-zero vector, so the rotation is left as is when the pin
            // sits exactly on its location.
            if ((m_PinLocation - transform.localPosition) != Vector3.zero)
            {
                transform.rotation = Quaternion.LookRotation(m_PinLocation - transform.localPosition, Vector3.up);
            }
        }

        private bool IsWithinFrustrum(Vector3 worldPos)
        {
            // Calculate the frustum the camera can see
            GeometryUtility.CalculateFrustumPlanes(m_mapController.Camera, frustumPlanes);

            distanceToPlane = Mathf.Infinity;
            bool isWithinFrustrum = true;
            
            // CalculateFrustumPlanes orders the planes left, right, bottom, top, near, far. Only
            // the four side planes are tested, so depth never counts as out of view.
            for (int i = 0; i < 4; i++)
            {
                if (!frustumPlanes[i].GetSide(worldPos))
                {
                    isWithinFrustrum = false;
                    
                    // find distance of point to plane and compare to smallest of all others
                    Vector3 point = frustumPlanes[i].ClosestPointOnPlane(worldPos);
                    // GetDistanceToPoint is signed and is negative for a point that fails GetSide,
                    // so the smallest value picks the side plane the point lies farthest beyond.
                    float distance = frustumPlanes[i].GetDistanceToPoint(worldPos);
                    if (distance < distanceToPlane)
                    {
                        closestFrustumPoint = point;
                        distanceToPlane = distance;
                        currentFrustumOffset = frustumOffsets[i];
                    }
                }
            }

            return isWithinFrustrum;
        }
        #endregion
    }
}
