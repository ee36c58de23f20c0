/*
 * Owns an enemy's pool of target-marker objects, each wrapped in a TargetVisual that holds its
 * position, velocity and on/off state. Init instantiates the prefab until the pool holds
 * maxTargetVisuals entries, and the first-entry shortcuts and the on/off loops rely on that. A
 * wrapping timer advanced by HandleTargetColors decides through TargetVisualOn when the markers
 * show. OnDestroy destroys the instances.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Reptile
{
    public class TargetVisual
    {
        public Transform tf;
        public GameObject gameObject;
        public MeshRenderer rend;

        public Vector3 pos;
        public Vector3 vel;
        public bool off;
        private Vector3 TARGET_VISUAL_OFF_POS = new Vector3(0, -10000, 0);

        public TargetVisual(Transform setTf, MeshRenderer setRend)
        {
            tf = setTf;
            gameObject = tf.gameObject;
            rend = setRend;
            // A new wrapper starts inactive until SetOn is called.
            SetOff();
        }

        /// <summary>
        /// Moves the transform and clears off but does not activate the GameObject; only SetOn does
        /// that.
        /// </summary>
        public void SetPos(Vector3 set)
        {
            off = false;
            pos = tf.position = set;
        }

        public void SetOff()
        {
            gameObject.SetActive(false);
            off = true;
        }

        public void SetOn()
        {
            gameObject.SetActive(true);
            off = false;
        }
    }

	public class EnemyTargets : MonoBehaviour
	{
        [SerializeField] private int maxTargetVisuals;
        /// <summary>
        /// These shortcuts all address element 0, and setting the position through them changes
        /// only the stored pos, not the transform.
        /// </summary>
        public Vector3 targetVisualPos { get { return targetVisuals[0].pos; } set { targetVisuals[0].pos = value;} }
        public float targetVisualPosY { get { return targetVisuals[0].pos.y;} set { targetVisuals[0].pos.y = value; } }
        public Vector3 targetVisualVel { get { return targetVisuals[0].vel; } set { targetVisuals[0].vel = value; } }
        public Transform targetVisualTf { get { return targetVisuals[0].tf; } }
        public TargetVisual targetVisualClass { get { return targetVisuals[0]; } }

        public int MaxTargetVisuals { get { return maxTargetVisuals; } }
        public GameObject targetVisualPrefab;
        private List<TargetVisual> targetVisuals = new List<TargetVisual>();
        public List<TargetVisual> TargetVisuals { get { return targetVisuals; } set { targetVisuals = value;} }

        internal float targetColorTimer = 1;


        // Spawn target visuals if there are not enough
        public void Init()
        {
            for (int i = targetVisuals.Count; i < maxTargetVisuals; i++)
            {
                Transform targetTf = GameObject.Instantiate(targetVisualPrefab).transform;
                // The prefab's first child must carry the MeshRenderer.
                TargetVisual targetVisual = new TargetVisual(targetTf, targetTf.GetChild(0).GetComponent<MeshRenderer>());
                targetVisuals.Add(targetVisual);
            }
        }

        public void HandleTargetColors(bool aboutToFire)
        {
            if (aboutToFire)
            {
                // Adds 10 × Core.dt and wraps into [0, 1): from 0.95 with a step of 0.01 it
                // reaches 1.05 and wraps to 0.05. The timer holds its value while not about to
                // fire and starts at 1, so the markers read as on.
                targetColorTimer = (targetColorTimer + 10 * Core.dt) % 1f;
            }
        }

        public void SetOffTargetVisuals()
        {
            for (int i = 0; i < maxTargetVisuals; i++)
            {
                targetVisuals[i].SetOff();
            }
        }

        public void SetOnTargetVisuals()
        {
            for (int i = 0; i < maxTargetVisuals; i++)
            {
                targetVisuals[i].SetOn();
            }
        }

        public bool TargetVisualOn()
        {
            return targetColorTimer > 0.5f;
        }

        public void OnDestroy()
        {
            for (int i = 0; i < maxTargetVisuals; i++)
            {
                // Unity reports a destroyed object as null, so instances that were already
                // destroyed are skipped.
                if(targetVisuals[i].tf != null)
                {
                    GameObject.Destroy(targetVisuals[i].tf.gameObject);
                }
            }
            targetVisuals.Clear();
        }
    }
}
