/*
 * Counts successful photos of this objective so mission code can read, set or reset the count.
 * Each qualifying photo adds one after a one-second delay.
 */
using System.Collections;
using UnityEngine;

namespace Reptile
{
    public class MissionPhotoObjective : BasePhotoObjective
    {
        private int succesfulPhotoCount;
        public int SuccesfulPhotoCount
        {
            get { return succesfulPhotoCount; }
            set { this.succesfulPhotoCount = value; }
        }

        public void ResetPhotoCount()
        {
            succesfulPhotoCount = 0;
        }

        protected override IEnumerator HandlePhotoSucces()
        {
            yield return new WaitForSeconds(1f);

            succesfulPhotoCount++;
        }
    }
}
