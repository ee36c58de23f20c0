/*
 * Aims the camera at a locked transform from behind the player and can hand the lock to another
 * enemy. Each frame it checks that the lock is still valid and releases it through the camera if
 * not. If switching is allowed, a firm stick or mouse flick picks the nearest visible enemy on
 * screen in that direction. The camera then sits on the line from the target through the player.
 */
using System;
using UnityEngine;

namespace Reptile
{
    public class CameraModeLock : CameraMode
    {
        private const float maxFindAngle = 90f;
        private const float maxDist = 30f;
        private const int sightLineMask = 2106385;

        Transform tfLock;
        Func<bool> funcValid;
        bool canSwitchToOtherEnemies;
        /// <summary>
        /// Static, so the hold state and switch time are shared by every lock mode and carry over
        /// when a new one is made.
        /// </summary>
        static bool holdingCamera;
        static float timeLastInput;

        public CameraModeLock(Transform tfLock, Func<bool> funcValid = null, bool canSwitchToOtherEnemies = false)
        {
            this.tfLock = tfLock;
            this.funcValid = funcValid;
            this.canSwitchToOtherEnemies = canSwitchToOtherEnemies;

            inputEnabled = true;
        }

        protected override void UpdatePos(int fixedFrameCounter)
        {
            // Once the lock is gone, the camera is released and this frame keeps the previous
            // outputs.
            if (tfLock == null || (funcValid != null && !funcValid()))
            {
                tfLock = null;
                cam.UnsetCamLock();
                return;
            }

            if (canSwitchToOtherEnemies)
            {
                const float fallbackDir = 0.5f;
                float minDir = cam.mouseForOrbit ? 5f : 1f;
                Vector2 steer = cam.orbitInput;
                float steerMag = Mathf.Max(Mathf.Abs(steer.x), Mathf.Abs(steer.y));

                // The dead band between 0.5 and minDir neither releases the hold nor triggers a
                // switch. The stick must drop below 0.5 before the next switch, so one push
                // switches one time.
                if (steerMag < fallbackDir)
                {
                    holdingCamera = false;
                }
                else if (steerMag > minDir)
                {
                    // Allows a switch only if at least 0.5 real seconds have passed; a stored time
                    // ahead of the current clock also allows it.
                    if (timeLastInput < Time.realtimeSinceStartup - 0.5f
                        || timeLastInput > Time.realtimeSinceStartup)
                    {
                        if (!holdingCamera)
                        {
                            holdingCamera = true;
                            timeLastInput = Time.realtimeSinceStartup;
                            BasicEnemy newEnemy = FindEnemyFromCur(steer);
                            if (newEnemy != null) cam.SetCamLock(newEnemy);
                        }
                    }
                }
            }

            lookAtPos = tfLock.position;
            targetLookAtY = lookAtPos.y;

            Vector3 playerPos = player.tf.position;

            Vector3 lookDir = playerPos - lookAtPos;
            float dist = lookDir.magnitude;
            // Places the camera 3 units past the player on the line from the target, 2.5 above the
            // player's feet. Obstructions are checked toward a point 1.5 above the player instead
            // of toward the target.
            position = lookAtPos + (lookDir / dist) * (dist + 3f);
            position.y = playerPos.y + 2.5f;

            positionFinal = HandleObstructions(position, playerPos + Vector3.up * 1.5f);
        }

        /// <summary>
        /// Returns the enemy closest in angle to the camera's forward direction, aimed 1.5 above
        /// its root. It must lie within 90 degrees and 30 units, with no sightLineMask collider on
        /// the line; null if none qualifies.
        /// </summary>
        public static BasicEnemy FindEnemy(GameplayCamera cam)
        {
            Transform camTf = cam.realTf;
            BasicEnemy retVal = null;

            BasicEnemy[] findArr = UnityEngine.Object.FindObjectsOfType<BasicEnemy>();

            if (findArr.Length > 0)
            {
                float maxDot = maxFindAngle;
                for (int i = 0; i < findArr.Length; ++i)
                {
                    Vector3 newDir = findArr[i].transform.position + Vector3.up * 1.5f - camTf.position;
                    float newAngle = Vector3.Angle(camTf.forward, newDir);
                    // The check passes on equal values, so a later enemy at the same angle
                    // replaces an earlier one.
                    if (!(newAngle > maxDot))
                    {
                        float newMag = newDir.sqrMagnitude;
                        if (!(newMag > maxDist * maxDist))
                        {
                            if (!Physics.Raycast(camTf.position, newDir, Mathf.Sqrt(newMag), sightLineMask))
                            {
                                maxDot = newAngle;
                                retVal = findArr[i];
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the enemy nearest in screen pixels to the current target whose screen offset
        /// does not point against steer. It must also pass the same cone, range and sight-line
        /// checks as FindEnemy; the current target is excluded.
        /// </summary>
        private BasicEnemy FindEnemyFromCur(Vector2 steer)
        {
            Transform camTf = cam.realTf;
            BasicEnemy retVal = null;
            BasicEnemy[] findArr = UnityEngine.Object.FindObjectsOfType<BasicEnemy>();

            if (findArr.Length > 0)
            {
                float minDot = float.MaxValue;
                Vector2 curScreenPos = cam.cam.WorldToScreenPoint(tfLock.position);

                for (int i = 0; i < findArr.Length; ++i)
                {
                    Vector3 newDir = findArr[i].transform.position + Vector3.up * 1.5f - camTf.position;
                    if (findArr[i].transform == tfLock || Vector3.Angle(camTf.forward, newDir) > maxFindAngle) continue;

                    float newMag = newDir.sqrMagnitude;
                    if (newMag > maxDist * maxDist) continue;

                    Vector2 newScreenPos = (Vector2)cam.cam.WorldToScreenPoint(findArr[i].transform.position) - curScreenPos;
                    if (Vector2.Dot(newScreenPos, steer) < 0f) continue;

                    float newDot = newScreenPos.sqrMagnitude;
                    if (newDot > minDot) continue;

                    if (!Physics.Raycast(camTf.position, newDir, Mathf.Sqrt(newMag), sightLineMask))
                    {
                        minDot = newDot;
                        retVal = findArr[i];
                    }
                }
            }

            return retVal;
        }
    }
}
