/*
 * Keeps a map marker's visibility in step with the game object it marks. One of the Assign methods
 * stores the target and its transform and places the pin through SetLocation. InitMapPin then
 * records the pin type. It permanently retires a graffiti or story pin whose target is missing,
 * and otherwise runs a first visibility check. While the pin stays valid, each PinUpdate re-checks
 * visibility by type through RefreshMapPin. OnPinEnable draws a vertical line from the pin down to
 * the ground beneath it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    public class MapPin : MonoBehaviour
    {
        public enum PinType
        {
            Pin,
            GraffitiPin,
            StoryObjectivePin,
            TaxiPin,
            ToiletPin,
            CypherPin,
        }

        #region fields

        protected Mapcontroller m_mapController { get; private set; }

        /// <summary>
        /// Set to false only in InitMapPin when a graffiti or story target is missing. Once false,
        /// PinUpdate never refreshes this pin again, and nothing here sets it back to true.
        /// </summary>
        private bool isMapPinValid = true;
        
        /// <summary>
        /// Read once in Awake. Graffiti checks use mapFound from this cached object, while the taxi
        /// check reads the save slot afresh each time.
        /// </summary>
        private StageProgress currentStageProgress;
        
        private GameObject graffitiSpotGameObject;
        
        /// <summary>
        /// Records whether this pin last switched itself on or off through EnableMapPinGameObject
        /// or DisableMapPinGameObject. The graffiti and objective refreshes check it so SetActive
        /// is only called on a change. EnablePin and DisablePin leave it unchanged.
        /// </summary>
        private bool isMapPinActive;
        
        /// <summary>
        /// Reused buffer for the two line endpoints. It is cleared at the start of every
        /// OnPinEnable so stale points never reach the renderer.
        /// </summary>
        private List<Vector3> positions = new List<Vector3>();

        private LineRenderer lineRenderer;
        
        internal PinType m_pinType;

        /// <summary>
        /// The associated graffiti spot, in case of a GraffitiMapPin
        /// </summary>
        private GraffitiSpot m_GraffitiSpot;
        
        /// <summary>
        /// The associated toilet object, in case of a ToiletMapPin
        /// </summary>
        private PublicToilet toilet;

        /// <summary>
        /// The associated cypher object, in case of a CypherMapPin
        /// </summary>
        private CharacterSelectSpot cypher;

        /// <summary>
        /// the transform of the objective this pin is locked on
        /// </summary>
        protected Transform objectiveTransform;
        
        /// <summary>
        /// the stored object that we attach to
        /// </summary>
        protected GameObject m_ObjectiveObject;

        /// <summary>
        /// Cached in Awake for UpdateLocation, which runs on every graffiti refresh while the map
        /// is found.
        /// </summary>
        private Transform myTransform;

        [SerializeField] private LayerMask layerMask;
        
        /// <summary>
        /// Optional. When set, a graffiti pin is shown only while this object is active; null
        /// imposes no condition.
        /// </summary>
        internal GameObject containingChapterObject;
        
        internal GameObject containingProgressObject;
        
        #endregion


        #region Main loop methods
        public virtual void Awake()
        {
            myTransform = transform;
            lineRenderer = GetComponent<LineRenderer>();
            // Needs the save slot to be loaded before the pin wakes, because the stage progress is
            // fetched only here.
            currentStageProgress = Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress();
        }

        public void InitMapPin(PinType pinType)
        {
            m_pinType = pinType;
            // Must run after the matching Assign call, since it tests m_GraffitiSpot or
            // m_ObjectiveObject. Taxi, toilet and cypher pins are never retired here. Toilet and
            // cypher pins have no case in SetupMapPin, so their visibility is first decided on the
            // next PinUpdate.
            if ((m_GraffitiSpot == null && m_pinType == PinType.GraffitiPin) ||
                (m_ObjectiveObject == null && m_pinType == PinType.StoryObjectivePin))
            {
                isMapPinValid = false;
                DisableMapPinGameObject();
                return;
            }
            SetupMapPin();
        }
        
        public virtual void OnPinEnable()
        {
            positions.Clear();
            RaycastHit hit;
            // Casts a 0.175-radius sphere straight down from 0.2 units above the pin, up to 1000
            // units, hitting only layerMask layers and ignoring triggers. Example: a pin at y 5
            // over ground at y 1 gives a line from (x, 5, z) to (x, 1, z). If nothing is hit, the
            // line is hidden.
            if (Physics.SphereCast(transform.position + 0.2f * Vector3.up, 0.175f, -Vector3.up, out hit, 1000, (int)layerMask,
                    QueryTriggerInteraction.Ignore))
            {
                positions.Add(transform.position);
                positions.Add(new Vector3(transform.position.x, hit.point.y, transform.position.z));
                lineRenderer.enabled = true;
                lineRenderer.SetPositions(positions.ToArray());
            }
            else
            {
                lineRenderer.enabled = false;
            }
        }

        public virtual void PinUpdate()
        {
            if (isMapPinValid)
            {
                RefreshMapPin();
            }
        }
        
        #endregion
        
        
        public void SetMapController(Mapcontroller mapcontroller)
        {
            m_mapController = mapcontroller;
        }
        
        
        #region Custom methods
        
        private void SetupMapPin()
        {
            switch (m_pinType)
            {
                case PinType.GraffitiPin:
                    graffitiSpotGameObject = m_GraffitiSpot.gameObject;

                    // A graffiti pin starts visible only if the spot is active, the stage map is
                    // found, no playable crew has claimed it, and every containing object that is
                    // set is active.
                    if (graffitiSpotGameObject.activeSelf
                        && currentStageProgress.mapFound
                        && !m_GraffitiSpot.ClaimedByPlayableCrew()
                        && (containingChapterObject == null || containingChapterObject.activeSelf)
                        && (containingProgressObject == null || containingProgressObject.activeSelf))
                    {
                        EnableMapPinGameObject();
                    }
                    else
                    {
                        DisableMapPinGameObject();
                    }
                    break;

                case PinType.StoryObjectivePin:
                    if (m_ObjectiveObject.activeSelf)
                    {
                        EnableMapPinGameObject();
                    }
                    else
                    {
                        DisableMapPinGameObject();
                    }
                    break;

                case PinType.TaxiPin:
                    RefreshTaxiPin();
                    break;
            }
        }

        private void RefreshMapPin()
        {
            switch (m_pinType)
            {
                case PinType.GraffitiPin:
                    RefreshGraffitiMapPin();
                    break;

                case PinType.StoryObjectivePin:
                    RefreshObjectivePin();
                    break;

                case PinType.TaxiPin:
                    RefreshTaxiPin();
                    break;

                case PinType.ToiletPin:
                    RefreshToiletPin();
                    break;

                case PinType.CypherPin:
                    RefreshCypherPin();
                    break;
            }
        }

        private void RefreshGraffitiMapPin()
        {
            // Hides the pin if the spot or a set container is inactive, or if the spot is claimed.
            // If the spot is unclaimed but the map is not yet found, the pin keeps its current
            // state. While the spot is shown, the pin tracks the spot's position every update.
            if (graffitiSpotGameObject.activeSelf == false
                || (containingChapterObject != null && containingChapterObject.activeSelf == false)
                || (containingProgressObject != null && containingProgressObject.activeSelf == false))
            {
                if (isMapPinActive)
                {
                    DisableMapPinGameObject();
                }
            }
            else
            {
                if (m_GraffitiSpot.ClaimedByPlayableCrew())
                {
                    if (isMapPinActive)
                    {
                        DisableMapPinGameObject();
                    }
                }
                else
                {
                    if (currentStageProgress.mapFound)
                    {
                        UpdateLocation();
                        if (!isMapPinActive)
                        {
                            EnableMapPinGameObject();
                        }
                    }
                }
            }
        }

        private void RefreshObjectivePin()
        {
            // Only ever hides the pin. A story pin is shown only by SetupMapPin, so an objective
            // that deactivates and later reactivates stays hidden.
            if (m_ObjectiveObject.activeSelf == false)
            {
                if (isMapPinActive)
                {
                    DisableMapPinGameObject();
                }
            }
        }

        private void RefreshTaxiPin()
        {
            bool taxiFound = Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress().taxiFound;

            // A taxi pin shows only when the current stage records the taxi as found and the save
            // slot is not taxi-locked.
            if (Core.Instance.SaveManager.CurrentSaveSlot.taxiLocked || taxiFound == false)
            {
                DisableMapPinGameObject();
            }
            else
            {
                EnableMapPinGameObject();
            }
        }

        private void RefreshToiletPin()
        {
            // Calls SetActive on every update, unlike the graffiti refresh, so visibility always
            // matches toilet.CanSwap.
            if (toilet.CanSwap == false)
            {
                DisableMapPinGameObject();
            }
            else
            {
                EnableMapPinGameObject();
            }
        }

        private void RefreshCypherPin()
        {
            // Shows the pin once the cypher is discovered and hides it otherwise, re-checked on
            // every update.
            if (cypher.discovered)
            {
                EnableMapPinGameObject();
            }
            else
            {
                DisableMapPinGameObject();
            }
        }

        private void EnableMapPinGameObject()
        {
            gameObject.SetActive(true);
            isMapPinActive = true;
        }

        private void DisableMapPinGameObject()
        {
            gameObject.SetActive(false);
            isMapPinActive = false;
        }

        /// <summary>
        /// Set the location of the pin based on assigned transform
        /// </summary>
        public virtual void SetLocation()
        {
            // Copies the target's world position into the pin's local position, so the pin sits at
            // those coordinates relative to its own parent.
            transform.localPosition = objectiveTransform.position;
        }

        public virtual void UpdateLocation()
        {
            // Keeps the previous local position so a move can be detected. The ground line was
            // drawn for the old spot and is only redrawn by OnPinEnable, so it is hidden once the
            // pin moves.
            Vector3 updatedPos = myTransform.localPosition;

            myTransform.localPosition = objectiveTransform.position;
            if (updatedPos != myTransform.localPosition && lineRenderer.enabled)
            {
                lineRenderer.enabled = false;
            }
        }

        /// <summary>
        /// Toggles only the game object. isMapPinActive keeps its old value, so the next graffiti
        /// or objective refresh may skip a needed SetActive.
        /// </summary>
        public void DisablePin()
        {
            gameObject.SetActive(false);
        }

        public void EnablePin()
        {
            gameObject.SetActive(true);
        }

        public void AssignGraffitiSpot(GraffitiSpot spot)
        {
            m_GraffitiSpot = spot;
            objectiveTransform = spot.transform;
            SetLocation();
        }

        /// <summary>
        /// called from within the Mapcontroller to assign a story objective
        /// </summary>
        public void AssignGameplayEvent(GameObject objectiveObject)
        {
            m_ObjectiveObject = objectiveObject;
            objectiveTransform = objectiveObject.transform;

            SetLocation();
        }

        /// <summary>
        /// Keeps only the transform, because taxi visibility depends on save data rather than the
        /// taxi object.
        /// </summary>
        public void AssignTaxi(GameObject taxiObject)
        {
            objectiveTransform = taxiObject.transform;
            SetLocation();
        }

        public void AssignToilet(PublicToilet toiletObject)
        {
            toilet = toiletObject;
            objectiveTransform = toiletObject.transform;
            SetLocation();
        }

        public void AssignCypher(CharacterSelectSpot cypherObject)
        {
            cypher = cypherObject;
            objectiveTransform = cypherObject.transform;
            SetLocation();
        }
        
        #endregion
    }
}
