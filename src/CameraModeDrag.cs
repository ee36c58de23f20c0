/*
 * Drives a free-following camera: the look-at update, orbit input, dragging behind the player,
 * then the obstruction check, every frame.
 */
using UnityEngine;

namespace Reptile
{
    public class CameraModeDrag : CameraMode
    {
        public CameraModeDrag()
        {
        }

        public override void Activate(Player player, CameraMode modePrev)
        {
            base.Activate(player, modePrev);
            inputEnabled = true;

            // Coming from the vert mode, the camera is re-placed behind the player instead of
            // continuing from that mode's position.
            if (modePrev is CameraModeVert) Reset();
        }

        protected override void UpdatePos(int fixedFrameCounter)
        {
            HandleLookAt(fixedFrameCounter);
            position = HandleCamInput(position);
            position = HandleDragging(position);
            positionFinal = HandleObstructions(position);
        }
    }
}
