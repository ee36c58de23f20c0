/*
 * Places the camera by the rules of a CameraZone, with input turned off. FIXED eases toward a set
 * point. PLANE_LIMITED slides the camera over a plane pushed outward along the zone's normal, or a
 * normal facing away from the center for cylinders. ROTATEAROUND keeps the camera 6 units outside
 * the player, facing the zone center, and trails the movement direction. FIXED_ANGLE holds a set
 * angle and distance from the look-at point. No obstruction check runs, so positionFinal equals
 * position.
 */
using UnityEngine;

namespace Reptile
{
    public class CameraModeZone : CameraMode
    {
        public CameraZone cameraZone;

        private float targetExtentPlaneLimited;
        private Vector3 rotateAroundGrindingViewCorrection;

        private Vector3 normalPlaneLimited;
        private Vector3 localPosPlaneLimited;

        // used for all camera modes
        private Vector3 basePos;

        public CameraModeZone(CameraZone cameraZone)
        {
            this.cameraZone = cameraZone;
        }

        public override void Activate(Player player, CameraMode modePrev)
        {
            base.Activate(player, modePrev);

            inputEnabled = false;
            basePos = position;

            if (cameraZone.cylinderPlaneLimited) 
            {
                normalPlaneLimited = GetCylinderNormal();
            }
            else
            {
                normalPlaneLimited = cameraZone.GetPlaneLimitNormal();
            }

            // The target plane lies dragDistanceMax beyond the zone's limit extent.
            targetExtentPlaneLimited = cameraZone.GetPlaneLimitExtent();
            targetExtentPlaneLimited += cam.dragDistanceMax;

            // Only the part of the camera's offset from the box center that lies along the normal
            // is kept; the plane-limited step eases this part outward.
            localPosPlaneLimited = Vector3.Project(position - cameraZone.box.transform.position, normalPlaneLimited);
        }

        private Vector3 GetCylinderNormal()
        {
            Vector3 directionToCenter = lookAtPos - cameraZone.box.transform.position;
            directionToCenter.y = 0;
            return directionToCenter.normalized;
        }

        private Vector3 GetRotateAroundNormal()
        {
            Vector3 directionToCenter = cameraZone.box.transform.position - player.tf.position;
            directionToCenter.y = 0;
            return directionToCenter.normalized;
        }
        private float GetRotateUpDownAngle()
        {
            Vector3 directionToCenter = cameraZone.box.transform.position - player.tf.position;
            directionToCenter.y = -directionToCenter.y / 20f;
            return directionToCenter.y;
        }

        /// <summary>
        /// Smoothed movement direction used by ROTATEAROUND to shift the camera sideways against
        /// travel.
        /// </summary>
        private Vector3 curVelOffset = Vector3.zero;
        protected override void UpdatePos(int fixedFrameCounter)
        {
            HandleLookAt(fixedFrameCounter);

            switch (cameraZone.cameraMode)
            {
                case CameraZoneMode.FIXED:
                    position = LerpTo(position, cameraZone.fixedCameraPoint.position, 3f);
                    break;
                case CameraZoneMode.PLANE_LIMITED:
                    if (cameraZone.cylinderPlaneLimited)
                    {
                        normalPlaneLimited = GetCylinderNormal();
                    }

                    // Along the normal, the camera eases out to the extent; ProjectOnPlane below
                    // removes that component from basePos, so the rest of the position follows the
                    // player.
                    localPosPlaneLimited = LerpTo(localPosPlaneLimited, targetExtentPlaneLimited * normalPlaneLimited, 3f);
                    
                    basePos = lookAtPos + normalPlaneLimited;
                    basePos.y = player.tf.position.y + cam.defaultCamHeight * CamHeightFactor();

                    position = cameraZone.box.transform.position + localPosPlaneLimited
                        + Vector3.ProjectOnPlane(basePos - cameraZone.box.transform.position, normalPlaneLimited);

                    break;
                case CameraZoneMode.ROTATEAROUND:
                    normalPlaneLimited = GetRotateAroundNormal();

                    // A plain Vector3.Lerp with Core.dt * 10, not the exponential LerpTo.
                    Vector3 cameraVelocityOffset = Vector3.Lerp(curVelOffset, player.GetVelocity().normalized, Core.dt * 10);
                    if (player.IsGrinding())
                    {
                        // While grinding, the vertical lift is 1 minus one twentieth of the
                        // center's height above the player; for example, 10 above gives 0.5.
                        rotateAroundGrindingViewCorrection = Vector3.up * (GetRotateUpDownAngle() + 1f);
                    }
                    else
                    {
                        rotateAroundGrindingViewCorrection = LerpTo(rotateAroundGrindingViewCorrection, Vector3.up, 3f);
                    }
                    position = player.tf.position - normalPlaneLimited * 6f + rotateAroundGrindingViewCorrection - Vector3.ProjectOnPlane(cameraVelocityOffset, normalPlaneLimited) * 3f;
                    curVelOffset = cameraVelocityOffset;
                    
                    break;
                case CameraZoneMode.FIXED_ANGLE:
                    position = lookAtPos + (Quaternion.AngleAxis(cameraZone.fixedAngle, Vector3.up)
                        * cameraZone.box.transform.forward) * cameraZone.fixedAngleDistance;
                    break;
            }

            positionFinal = position;

            // When the zone's area name is non-empty, ShowInformation is called with it and 0.5 on
            // every update.
            if(cameraZone.showAreaName != "")
            {
                player.ShowInformation(cameraZone.showAreaName, 0.5f);
            }
        }
    }
}
