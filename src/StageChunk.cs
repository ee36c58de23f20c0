/*
 * Splits a stage into camera-driven regions. Each chunk watches whether the camera is inside any
 * of its box colliders and switches its game object, street life clusters, moving objects and junk
 * on or off to match. On stage initialization every chunk registers itself and initializes nested
 * chunks first. It then keeps only the Junk, StreetLifeCluster and MoveObject components that no
 * nested chunk has already claimed, so each one is updated by only one chunk. Every frame
 * UpdateChunk tests the camera position and activates an inactive chunk as soon as the camera
 * enters. While active, the chunk updates its contents and counts down a one-second grace after
 * the camera leaves before deactivating.
 */
using UnityEngine;

namespace Reptile
{
    public class StageChunk : MonoBehaviour, IStaticMeshCombineTarget
    {
        public void Awake()
        {
            // A chunk starts active; the first UpdateChunk that finds the camera outside begins
            // the one-second countdown to deactivation.
            isActive = true;
            StageManager.OnStageInitialized += OnStageInitialized;
        }

        private void OnStageInitialized()
        {
            // A parent chunk may already have initialized this one during its own setup.
            if (!initialized)
            {
                InitStageChunk();
            }
        }

        internal void InitStageChunk()
        {
            // The flag keeps event subscription, registration and filtering from running twice for
            // the same chunk.
            if (!initialized)
            {
                // Subscribing to Core.OnUpdate instead of using Unity's Update keeps UpdateChunk
                // running while the chunk's game object is inactive. That is what lets a hidden
                // chunk notice the camera coming back.
                Core.OnUpdate += UpdateChunk;
                WorldHandler.instance.SceneObjectsRegister.RegisterStageChunk(this);
                // Without a TriggerHolder, the chunk's own box colliders define its area; with
                // one, every box collider under that transform does.
                if (TriggerHolder == null)
                {
                    colliders = GetComponents<BoxCollider>();
                }
                else
                {
                    colliders = TriggerHolder.GetComponentsInChildren<BoxCollider>();
                }
                // GetComponentsInChildren includes this chunk itself, hence the self checks below
                // and the Length > 1 test for nested chunks.
                StageChunk[] childChunks = GetComponentsInChildren<StageChunk>();
                for (int i = 0; i < childChunks.Length; i++)
                {
                    if (childChunks[i] != this)
                    {
                        // Nested chunks are initialized before filtering because the filters read
                        // their already filtered arrays.
                        childChunks[i].InitStageChunk();
                    }
                }
                // Junk is gathered including inactive objects, while clusters and move objects are
                // gathered only from active ones.
                Junk[] allJunkInChunk = GetComponentsInChildren<Junk>(true);
                StreetLifeCluster[] allClustersInChunk = GetComponentsInChildren<StreetLifeCluster>();
                MoveObject[] allMoveObjectsInChunk = GetComponentsInChildren<MoveObject>();
                // With only this chunk in the list, nothing can be claimed elsewhere, so the full
                // arrays are kept unchanged.
                if (childChunks.Length > 1)
                {
                    FilterJunk(childChunks, allJunkInChunk, out junkOnlyInThisChunk);
                    FilterStreetLifeCluster(childChunks, allClustersInChunk, out streetLifeClusters);
                    FilterMoveObjects(childChunks, allMoveObjectsInChunk, out moveObjects);
                }
                else
                {
                    junkOnlyInThisChunk = allJunkInChunk;
                    streetLifeClusters = allClustersInChunk;
                    moveObjects = allMoveObjectsInChunk;
                }
                junkBehaviour = new JunkBehaviour();
                junkBehaviour.Init(junkOnlyInThisChunk);
                for (int j = 0; j < moveObjects.Length; j++)
                {
                    // Move objects are initialized once here and afterwards updated only while
                    // this chunk is active.
                    moveObjects[j].Init();
                }
                initialized = true;
            }
        }

        private void FilterMoveObjects(StageChunk[] childChunks, MoveObject[] allMoveObjectsInChunk,
            out MoveObject[] resultMoveObjectsArray)
        {
            // The descendants' arrays are already filtered, so summing their lengths counts each
            // claimed move object once; this sum sizes the result array.
            int moveObjectsOwnedByChildren = 0;
            for (int i = 0; i < childChunks.Length; i++)
            {
                if (childChunks[i] != this)
                {
                    moveObjectsOwnedByChildren += childChunks[i].moveObjects.Length;
                }
            }
            FilterTypeArray(childChunks, allMoveObjectsInChunk, out resultMoveObjectsArray, moveObjectsOwnedByChildren,
                FilterMoveObjectsChecker);
        }

        private void FilterStreetLifeCluster(StageChunk[] childChunks,
            StreetLifeCluster[] allClustersInChunk, out StreetLifeCluster[] resultClustersArray)
        {
            // Same counting as for move objects, over the children's filtered cluster arrays.
            int clustersOwnedByChildren = 0;
            for (int i = 0; i < childChunks.Length; i++)
            {
                if (childChunks[i] != this)
                {
                    clustersOwnedByChildren += childChunks[i].streetLifeClusters.Length;
                }
            }
            FilterTypeArray(childChunks, allClustersInChunk, out resultClustersArray, clustersOwnedByChildren,
                FilterStreetlifeClusterChecker);
        }

        private void FilterJunk(StageChunk[] childChunks, Junk[] allJunkInChunk,
            out Junk[] resultJunkArray)
        {
            // Same counting again, over the children's filtered junk arrays.
            int junkOwnedByChildren = 0;
            for (int i = 0; i < childChunks.Length; i++)
            {
                if (childChunks[i] != this)
                {
                    junkOwnedByChildren += childChunks[i].junkOnlyInThisChunk.Length;
                }
            }
            FilterTypeArray(childChunks, allJunkInChunk, out resultJunkArray, junkOwnedByChildren, FilterJunkChecker);
        }

        private bool FilterJunkChecker(StageChunk childChunk, Junk junkToCheck)
        {
            // Linear search by == through one child's filtered junk.
            bool result = false;
            Junk[] childJunk = childChunk.junkOnlyInThisChunk;
            for (int i = 0; i < childJunk.Length; i++)
            {
                if (childJunk[i] == junkToCheck)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private bool FilterStreetlifeClusterChecker(StageChunk childChunk, StreetLifeCluster streetLifeClusterToCheck)
        {
            bool result = false;
            StreetLifeCluster[] childClusters = childChunk.streetLifeClusters;
            for (int i = 0; i < childClusters.Length; i++)
            {
                if (childClusters[i] == streetLifeClusterToCheck)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private bool FilterMoveObjectsChecker(StageChunk childChunk, MoveObject moveObjectToCheck)
        {
            bool result = false;
            MoveObject[] childMoveObjects = childChunk.moveObjects;
            for (int i = 0; i < childMoveObjects.Length; i++)
            {
                if (childMoveObjects[i] == moveObjectToCheck)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Copies, in original order, every entry that no nested chunk claims. The result is sized
        /// as total minus the children's count: 10 junk with 3 claimed by children gives an array
        /// of 7, filled from slot 0.
        /// </summary>
        private void FilterTypeArray<T>(StageChunk[] childChunks, T[] allJunkInChunk,
            out T[] resultJunkArray, int totalJunkInChildren, StageChunk.FilterCheckTypeFunction<T> checkFunction)
        {
            int nextSlot = 0;
            resultJunkArray = new T[allJunkInChunk.Length - totalJunkInChildren];
            for (int i = 0; i < allJunkInChunk.Length; i++)
            {
                bool ownedByChild = false;
                T entry = allJunkInChunk[i];
                for (int j = 0; j < childChunks.Length; j++)
                {
                    // This chunk is skipped because its own arrays are the ones being built.
                    if (childChunks[j] != this && checkFunction(childChunks[j], entry))
                    {
                        ownedByChild = true;
                        break;
                    }
                }
                if (!ownedByChild)
                {
                    resultJunkArray[nextSlot++] = entry;
                }
            }
        }

        /// <summary>
        /// Tests whether a world point lies inside a rotated, scaled box collider. It moves the
        /// point into the collider's local space relative to the box centre and compares each axis
        /// with half the size. Example: size (4, 2, 2) at centre zero holds local x 1.9 but not 2,
        /// because the bounds are strict and a point on a face counts as outside.
        /// </summary>
        internal static bool PointInOBB(Vector3 point, BoxCollider box)
        {
            Vector3 size = box.size;
            point = box.transform.InverseTransformPoint(point) - box.center;
            float halfX = size.x * 0.5f;
            float halfY = size.y * 0.5f;
            float halfZ = size.z * 0.5f;
            return point.x < halfX && point.x > -halfX && point.y < halfY && point.y > -halfY && point.z < halfZ &&
                   point.z > -halfZ;
        }

        internal static void ActivateIfPointIsInChunk(StageChunk chunk, Vector3 position)
        {
            // Only an inactive chunk tests the point here; an active one relies on UpdateChunk for
            // its camera test.
            if (!chunk.isActive)
            {
                int colliderCount = chunk.colliders.Length;
                bool pointInside = false;
                for (int i = 0; i < colliderCount && !pointInside; i++)
                {
                    pointInside = StageChunk.PointInOBB(position, chunk.colliders[i]);
                }
                // Acts only on a change, so a point that stays inside does not reactivate the
                // chunk on every call; entering sets the one-second grace and activates.
                if (pointInside != chunk.camIsInChunk)
                {
                    chunk.camIsInChunk = pointInside;
                    if (pointInside)
                    {
                        chunk.timer = 1f;
                        chunk.ActivateChunk(true);
                    }
                }
            }
            // Also runs right after activation above. Clusters switch on according to the current
            // wanted level and whether a combat encounter is running, and clusters near the point
            // are reset.
            if (chunk.isActive)
            {
                int wantedStars = WantedManager.instance.WantedStars;
                bool inCombat = WorldHandler.instance.currentEncounter is CombatEncounter;
                int clusterCount = chunk.streetLifeClusters.Length;
                for (int j = 0; j < clusterCount; j++)
                {
                    StreetLifeCluster.SetClusterActiveIfAllowed(chunk.streetLifeClusters[j], wantedStars, inCombat);
                    StreetLifeCluster.ForceStreetlifeResetWhenInRange(chunk.streetLifeClusters[j], position);
                }
            }
        }

        public void UpdateChunk()
        {
            // camIsInChunk is rebuilt each frame: false unless one of the colliders contains the
            // camera, and any hit refills the grace timer to one second.
            camIsInChunk = false;
            Vector3 currentCameraPosition = WorldHandler.instance.CurrentCameraPosition;
            for (int i = colliders.Length, j = 0; j < i; j++)
            {
                if (StageChunk.PointInOBB(currentCameraPosition, colliders[j]))
                {
                    camIsInChunk = true;
                    timer = 1f;
                    break;
                }
            }
            if (!isActive)
            {
                if (camIsInChunk)
                {
                    ActivateChunk(true);
                    // The frame that activates the chunk returns before updating its contents, so
                    // updates begin on the next frame.
                    return;
                }
            }
            else
            {
                Vector3 cameraPosition = WorldHandler.instance.CurrentCameraPosition;
                UpdateStreetLife(cameraPosition);
                UpdateMoveObjects(cameraPosition);
                JunkBehaviour.JunkUpdate(junkBehaviour, Core.dt);
                // With the camera outside, timer counts down by Core.dt, so the chunk deactivates
                // one second after the camera was last inside.
                if (!camIsInChunk)
                {
                    timer -= Core.dt;
                    if (timer <= 0f)
                    {
                        ActivateChunk(false);
                    }
                }
            }
        }

        public void ActivateChunk(bool set)
        {
            isActive = set;
            // Deactivating the game object hides everything under it, while UpdateChunk keeps
            // being called through Core.OnUpdate.
            gameObject.SetActive(set);
            if (set)
            {
                // Reactivation restores all junk tracked by junkBehaviour.
                JunkBehaviour.RestoreAll(junkBehaviour);
                return;
            }
            int clusterCount = streetLifeClusters.Length;
            for (int i = 0; i < clusterCount; i++)
            {
                // Clusters are switched off explicitly when the chunk goes inactive.
                streetLifeClusters[i].SetClusterActive(false);
            }
        }

        private void UpdateStreetLife(Vector3 currentCameraPosition)
        {
            int wantedStars = WantedManager.instance.WantedStars;
            int clusterCount = streetLifeClusters.Length;
            for (int i = 0; i < clusterCount; i++)
            {
                streetLifeClusters[i].UpdateStreetLifeCluster(currentCameraPosition, wantedStars);
            }
        }

        private void UpdateMoveObjects(Vector3 currentCameraPosition)
        {
            for (int i = 0; i < moveObjects.Length; i++)
            {
                moveObjects[i].UpdateMoveObject(currentCameraPosition);
            }
        }

        public void OnDestroy()
        {
            StageManager.OnStageInitialized -= OnStageInitialized;
            // Unhooks the static events so a destroyed chunk is not called again, then drops
            // references to its content.
            Core.OnUpdate -= UpdateChunk;
            junkBehaviour = null;
            TriggerHolder = null;
            streetLifeClusters = null;
            moveObjects = null;
            colliders = null;
        }

        public Transform TriggerHolder;

        /// <summary>
        /// Seconds left before an active chunk with the camera outside deactivates; refilled to 1
        /// while the camera is inside.
        /// </summary>
        private float timer;

        private BoxCollider[] colliders;

        /// <summary>
        /// These three arrays hold only the items not claimed by nested chunks; parent chunks read
        /// them during their own filtering.
        /// </summary>
        internal Junk[] junkOnlyInThisChunk;

        internal StreetLifeCluster[] streetLifeClusters;

        internal MoveObject[] moveObjects;

        /// <summary>
        /// Written both by UpdateChunk and by ActivateIfPointIsInChunk.
        /// </summary>
        internal bool camIsInChunk;

        private JunkBehaviour junkBehaviour;

        /// <summary>
        /// Mirrors the game object's active state as set by ActivateChunk.
        /// </summary>
        private bool isActive;

        private bool initialized;

        /// <summary>
        /// Signature of the per-type ownership checks handed to FilterTypeArray.
        /// </summary>
        private delegate bool FilterCheckTypeFunction<T>(StageChunk childChunk, T junkToCheck);
    }
}
