/*
 * Holds the camera beside the wall during a wallrun. The look-at point sits off the player along
 * the wall's normal, the camera trails toward a point further out, and orbit input can change only
 * its height, ramped in over the first half second. The tilt is set straight to the side of the
 * wall.
 */
using UnityEngine;

namespace Reptile
{
    public class CameraModeWallrun : CameraMode
    {
        private WallrunLineAbility wallrunAbility;
        private float startFade = 0f;

        public CameraModeWallrun(WallrunLineAbility wallrunAbility)
        {
            this.wallrunAbility = wallrunAbility;
        }

        public override void Activate(Player player, CameraMode modePrev)
        {
            base.Activate(player, modePrev);
            inputEnabled = true;
            startFade = 0f;
        }

        protected override void UpdatePos(int fixedFrameCounter)
        {
            startFade += dt * 2f;
            if (startFade > 1f) startFade = 1f;

            lookAtPos = LerpTo(lookAtPos, player.tf.position +
                wallrunAbility.wallrunFaceNormal * cam.wallrunPlayerCenterOffset + Vector3.up * cam.wallrunPlayerYOffset, 15f);
            // Only the height of the orbit result is used. The call also keeps the fade up to
            // date.
            float targetHeight = HandleCamInput(position).y;

            // Because lookAtPos already includes the center offset, this puts the camera
            // wallrunAwayFromWall from the player along the normal.
            Vector3 idealPos = lookAtPos +
                wallrunAbility.wallrunFaceNormal * (cam.wallrunAwayFromWall - cam.wallrunPlayerCenterOffset);
            position = LerpTo(position, idealPos, cam.wallrunDragBehind);

            // The orbit height applies fully only while manualOrbitFactor is 1 and after startFade
            // has reached 1.
            position.y = Mathf.Lerp(position.y, targetHeight, manualOrbitFactor * startFade);
            positionFinal = HandleObstructions(position);

            tilt = cam.wallrunTiltAngle * (player.wallrunAbility.animSide == Side.RIGHT ? 1f : -1f);
        }
    }
}
