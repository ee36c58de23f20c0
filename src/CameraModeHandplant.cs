/*
 * Keeps the camera at a fixed distance around the look-at point during a handplant. Horizontal
 * movement input is added to the orbit input, and the height eases toward a default offset either
 * during a screw spin or until the player orbits by hand.
 */
using UnityEngine;

namespace Reptile
{
    public class CameraModeHandplant : CameraMode
    {
        private HandplantAbility handPlantAbility;
        private bool goToDefault = false;

        public CameraModeHandplant(HandplantAbility handPlantAbility)
        {
            this.handPlantAbility = handPlantAbility;
        }

        public override void Activate(Player player, CameraMode modePrev)
        {
            base.Activate(player, modePrev);
            inputEnabled = true;
            goToDefault = true;
        }

        protected override void UpdatePos(int fixedFrameCounter)
        {
            HandleLookAt(fixedFrameCounter);

            bool isOrbitInput = cam.orbitInput != Vector2.zero;
            if (isOrbitInput) goToDefault = false;

            // Horizontal move input counts as orbit input, so steering also resets the fade and
            // keeps manualOrbitFactor at 1.
            position = HandleCamInput(position, new Vector2(player.moveInputPlain.x, 0f));

            position = LerpTo(position, lookAtPos + (position - lookAtPos).normalized * cam.handplantCamDist, 2f);

            if (handPlantAbility.screwSpinTimer > 0f)
            {
                // During a spin the fade is inverted: the factor is 0 while orbiting and grows
                // afterwards, so a manual angle is held and then eased back.
                manualOrbitFactor = Mathf.Clamp01(lastOrbitTimer);
                position.y = LerpTo(position.y, lookAtPos.y + cam.handplantHeightOffsetDefault, 6f * manualOrbitFactor);
            }
            else if (goToDefault || (player.moveInputPlain.x != 0f && !isOrbitInput))
            {
                position.y = LerpTo(position.y, lookAtPos.y + cam.handplantHeightOffsetDefault, 6f * manualOrbitFactor);
            }

            positionFinal = HandleObstructions(position);
        }
    }
}
