/*
 * Holds the scene references for one arm of an enemy and switches its parts on and off: two sets
 * of grind-line objects, steam and smoke particle effects, and the arm's visuals. The grind-line
 * swaps and the radius update do nothing once armAlive is false. DeactivateAllGrindLines ignores
 * that flag, so lines can still be cleared after the arm is gone. In this class only ResetArm sets
 * armAlive back to true, so it must run before the grind-line methods take effect again.
 */
using UnityEngine;

namespace Reptile
{
    /// <summary>
    /// Serializable lets Unity store and edit an Arm's references inline inside whichever component
    /// holds it.
    /// </summary>
    [System.Serializable]
    public class Arm
    {
        public bool armAlive;
        public Transform armRoot;
        public EnemyExtension armExtension;
        public ParticleSystem armSteam;
        public ParticleSystem armSmoke;
        public ParticleSystem armExplosion;
        /// <summary>
        /// The long and short sets are used as alternatives: each swap method turns one whole set
        /// off and the other on.
        /// </summary>
        public GameObject[] armGrindLinesLong;
        public GameObject[] armGrindLinesShort;
        public SkinnedMeshRenderer hand;
        public GameObject handStandIn;

        public void SwitchToShortGrindLines()
        {
            if (!armAlive) return;
            for (int i = 0; i < armGrindLinesLong.Length; i++)
            {
                armGrindLinesLong[i].SetActive(false);
            }

            for (int i = 0; i < armGrindLinesShort.Length; i++)
            {
                armGrindLinesShort[i].SetActive(true);
            }
        }

        public void SwitchToLongGrindLines()
        {
            if (!armAlive) return;
            for (int i = 0; i < armGrindLinesShort.Length; i++)
            {
                armGrindLinesShort[i].SetActive(false);
            }

            for (int i = 0; i < armGrindLinesLong.Length; i++)
            {
                armGrindLinesLong[i].SetActive(true);
            }
        }

        public void DeactivateAllGrindLines()
        {
            for (int i = 0; i < armGrindLinesLong.Length; i++)
            {
                armGrindLinesLong[i].SetActive(false);
            }

            for (int i = 0; i < armGrindLinesShort.Length; i++)
            {
                armGrindLinesShort[i].SetActive(false);
            }
        }

        /// <summary>
        /// Restores the arm to a live state: scale back to one, root and hand visible again, and
        /// the extension closed with its graffiti spots reset.
        /// </summary>
        public void ResetArm()
        {
            armAlive = true;
            hand.enabled = true;
            armRoot.localScale = Vector3.one;
            armRoot.gameObject.SetActive(true);
            armExtension.CloseExtension();
            armExtension.ResetGraffitiSpots();
        }

        /// <summary>
        /// Returns true only when this call started the steam; calling it while the effect already
        /// plays changes nothing and returns false. The same pattern holds for the stop and
        /// overheat methods below.
        /// </summary>
        public bool PlaySteam()
        {
            if (!armSteam.isPlaying)
            {
                armSteam.Play();
                return true;
            }
            return false;
        }

        public bool StopSteam()
        {
            if (armSteam.isPlaying)
            {
                armSteam.Stop();
                return true;
            }
            return false;
        }

        public bool PlayOverheat()
        {
            if (!armSmoke.isPlaying)
            {
                armSmoke.Play();
                return true;
            }
            return false;
        }

        public bool StopOverheat()
        {
            if (armSmoke.isPlaying)
            {
                armSmoke.Stop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each grind-line object needs a CapsuleCollider, since the result of GetComponent is used
        /// directly; the radius is written to both sets, active or not.
        /// </summary>
        public void SetGrindLineRadiuses(float radius)
        {
            if (!armAlive) return;
            for (int i = 0; i < armGrindLinesLong.Length; i++)
            {
                armGrindLinesLong[i].GetComponent<CapsuleCollider>().radius = radius;
            }

            for (int i = 0; i < armGrindLinesShort.Length; i++)
            {
                armGrindLinesShort[i].GetComponent<CapsuleCollider>().radius = radius;
            }
        }
    }
}
