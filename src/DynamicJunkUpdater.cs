/*
 * Pools junk objects that can be spawned at runtime. Awake instantiates every pool entry up front,
 * parks each one far below the scene, and registers the whole array with a JunkBehaviour in the
 * non-updating state. AddJunk picks a slot inside the requested type's range, moves that slot's
 * origin to the given pose and restores it. On its first call AddJunk also subscribes to
 * Core.OnUpdate, so the shared JunkBehaviour is stepped every frame until OnDestroy unsubscribes.
 */
using System;
using UnityEngine;

namespace Reptile
{
    public class DynamicJunkUpdater : MonoBehaviour
    {
        private JunkBehaviour junkBehaviour;
        private bool isUpdating;
        /// <summary>
        /// AddJunk picks an entry by casting the DynamicJunk value to int; the defaults give ranges
        /// of 10 and 5 slots.
        /// </summary>
        public DynamicJunkInfo[] junkInfo = new DynamicJunkInfo[]{
            new DynamicJunkInfo() { prefab = null, count = 10, rollingIndex = 0 },
            new DynamicJunkInfo() { prefab = null, count = 5, rollingIndex = 0 }
        };

        private Junk[] dynamicJunk;

        [Serializable]
        public struct DynamicJunkInfo
        {
            /// <summary>
            /// Start of this type's range in dynamicJunk, filled in by Awake; with counts 10 and 5
            /// the offsets are 0 and 10, and the array holds 15 entries.
            /// </summary>
            [HideInInspector] public int offsetInArray;
            /// <summary>
            /// Next slot, counted from offsetInArray, for the round-robin fallback in AddJunk.
            /// </summary>
            [HideInInspector] public int rollingIndex;
            public int count;
            public GameObject prefab;
        }
        
        private void Awake()
        {
            Vector3 hidingPosition = new Vector3(0f, -1000f, 0f);

            //prepare info arrays
            int arrayCount = 0;
            for(int i = 0; i < junkInfo.Length; i++)
            {
                junkInfo[i].offsetInArray = arrayCount;
                arrayCount += junkInfo[i].count;
            }
            dynamicJunk = new Junk[arrayCount];

            //spawn junk
            int counter = 0;
            for (int i = 0; i < junkInfo.Length; i++)
            {
                for(int j = counter; j < counter + junkInfo[i].count; j++)
                {
                    dynamicJunk[j] = Instantiate(junkInfo[i].prefab, hidingPosition, Quaternion.identity).GetComponent<Junk>();
                    dynamicJunk[j].destroyTimer = 0f;
                }
                counter += junkInfo[i].count;
            }

            //non updating junk updater
            junkBehaviour = new JunkBehaviour();
            junkBehaviour.Init(dynamicJunk);
            for (int i = 0; i < dynamicJunk.Length; i++)
            {
                // Every entry starts non-updating, which is the state AddJunk's first scan looks
                // for.
                JunkBehaviour.SetJunkToNotUpdate(junkBehaviour, dynamicJunk[i]);
            }
        }        
        private void OnDestroy()
        {
            isUpdating = false;
            junkBehaviour = null;
            Core.OnUpdate -= OnCoreUpdate;
        }
        private void OnCoreUpdate()
        {
            JunkBehaviour.JunkUpdate(junkBehaviour, Core.dt);
        }


        public Rigidbody AddJunk(DynamicJunk junkToSpawn, Vector3 position, Quaternion rotation)
        {
            // dji is a copy of the struct, so the rolling index below is written back through
            // junkInfo directly.
            DynamicJunkInfo dji = junkInfo[(int)junkToSpawn];
            int offset = dji.offsetInArray;
            int usedIndex = -1;
            int iterIndex = dynamicJunk.Length - 1;
            int subarrayIndex = dynamicJunk[iterIndex]._startIndex;
            // The first scan walks down from the last entry while entries are non-updating, and it
            // takes the first one whose _startIndex falls inside this type's range; it stops at
            // the first updating entry.
            while (JunkBehaviour.IsJunkNonUpdating(junkBehaviour.nonupdatingJunkIndex, iterIndex))
            {
                if(subarrayIndex < offset || subarrayIndex >= offset + dji.count)
                {
                    iterIndex--;
                    subarrayIndex = dynamicJunk[iterIndex]._startIndex;
                }
                else
                {
                    usedIndex = iterIndex;
                    break;
                }
            }
            if(usedIndex < 0)
            {
                iterIndex = 0;
                subarrayIndex = dynamicJunk[iterIndex]._startIndex;
                // The second scan walks up from index 0 while entries are moving, and it takes the
                // first one inside the type's range.
                while (JunkBehaviour.IsJunkMoving(junkBehaviour.kickedJunkIndex, iterIndex))
                {
                    if (subarrayIndex < offset || subarrayIndex >= offset + dji.count)
                    {
                        iterIndex++;
                        subarrayIndex = dynamicJunk[iterIndex]._startIndex;
                    }
                    else
                    {
                        usedIndex = iterIndex;
                        break;
                    }
                }
            }

            // If neither scan found a slot, the type's slots are reused in turn.
            if (usedIndex < 0)
            {
                usedIndex = offset + dji.rollingIndex;
                // Example: for the second type (offset 10, count 5) with rollingIndex 4, slot 14
                // is used and rollingIndex wraps to 0.
                junkInfo[(int)junkToSpawn].rollingIndex = (dji.rollingIndex + 1) % dji.count;
            }
            Junk junk = dynamicJunk[usedIndex];
            junk.originPosition = position;
            junk.originRotation = rotation;
            junk.destroyTimer = 0f;

            JunkBehaviour.RestoreSingle(junkBehaviour, junk);

            // isUpdating keeps the handler from being added to Core.OnUpdate more than once.
            if (!isUpdating)
            {
                Core.OnUpdate += OnCoreUpdate;
                isUpdating = true;
            }

            return junk.rigidBody;
        }

    }
}
