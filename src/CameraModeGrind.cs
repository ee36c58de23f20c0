/*
 * Follows the player while grinding. It looks at the player, applies orbit input, and drags the
 * camera with a height offset that depends on the grind slope and a pull behind the player, then
 * tilts the view when grindTilt.x leans to one side.
 */
using UnityEngine;

namespace Reptile
{
    public class CameraModeGrind : CameraMode
    {
        private GrindAbility grindAbility;

        public CameraModeGrind(GrindAbility grindAbility)
        {
            this.grindAbility = grindAbility;
        }

        public override void Activate(Player player, CameraMode modePrev)
        {
            base.Activate(player, modePrev);
            inputEnabled = true;
        }

        protected override void UpdatePos(int fixedFrameCounter)
        {
            HandleLookAt(fixedFrameCounter);
            position = HandleCamInput(position);

            Vector3 flatDir = player.dir;
            flatDir.y = 0f;

            // The pitch of player.dir in degrees, positive when the direction points upward.
            float angleDown = Mathf.Atan2(player.dir.y, Mathf.Sqrt(flatDir.x * flatDir.x + flatDir.z * flatDir.z)) * Mathf.Rad2Deg;


            // Example: a default of 1, a quotient of 30 and a pitch of 15 give 0.5 before
            // clamping.
            float heightOffset = Mathf.Clamp(cam.grindHeightOffsetDefault - angleDown / cam.grindHeightOffsetAngleQuotient,
                cam.grindHeightOffsetMin, cam.grindHeightOffsetMax);

            if (player.tf.up.y < 0f)
            {
                // Upside down, the offset shrinks with up.y; for example, up.y -1 multiplies it by
                // 0.
                heightOffset *= player.tf.up.y + 1f;
            }

            position = HandleDragging(position, heightOffset, cam.grindPushBehind);
            positionFinal = HandleObstructions(position);

            float angle = 0f;
            // The tilt only changes once grindTilt.x passes 0.5 either way; it then leans against
            // that side by grindTiltMax and eases there at grindTiltSpeed.
            if (Mathf.Abs(grindAbility.grindTilt.x) > 0.5f) angle = -Mathf.Sign(grindAbility.grindTilt.x) * cam.grindTiltMax;

            tilt = LerpTo(tilt, angle, cam.grindTiltSpeed);
        }
    }
}
