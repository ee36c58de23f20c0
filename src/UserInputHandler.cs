/*
 * Samples player input into a reusable InputBuffer struct on each call. Awake caches GameInput
 * from Core, which PollInputs needs. PollInputs reads the pressed-this-frame and held state for
 * each gameplay action, spray's held state from the previous frame, and two movement axes. It
 * writes them through the ref parameter and returns a copy of the filled struct.
 */
using System;
using UnityEngine;

namespace Reptile
{
    public class UserInputHandler : MonoBehaviour
    {
        /// <summary>
        /// A plain value type that callers hold and pass by ref. The frame field is never written
        /// by PollInputs and keeps whatever the caller stored.
        /// </summary>
        [Serializable]
        public struct InputBuffer
        {

            public Int32 frame;

            /// <summary>
            /// Spray is the only action with a previous-frame held flag, so a caller can compare
            /// its held state across two frames.
            /// </summary>
            public Boolean sprayButtonHeldPrevFrame;
            public Boolean sprayButtonHeld;
            public Boolean sprayButtonNew;
            public Boolean jumpButtonHeld;
            public Boolean jumpButtonNew;

            public Boolean trick1ButtonHeld;
            public Boolean trick1ButtonNew;
            public Boolean trick2ButtonHeld;
            public Boolean trick2ButtonNew;
            public Boolean trick3ButtonHeld;
            public Boolean trick3ButtonNew;
            public Boolean slideButtonHeld;
            public Boolean slideButtonNew;
            public Boolean danceButtonHeld;
            public Boolean danceButtonNew;
            public Boolean boostButtonHeld;
            public Boolean switchStyleButtonNew;
            public Boolean switchStyleButtonHeld;
            public Boolean boostButtonNew;

            public Boolean walkButtonHeld;
            public Boolean walkButtonNew;

            /// <summary>
            /// Axis values come straight from GameInput.GetAxis, with no dead zone or clamping
            /// applied here.
            /// </summary>
            public Single moveAxisX;
            public Single moveAxisY;
        }

        #region b0906422-36ed-474a-a1f2-4eb11f532f29
        /// <summary>
        /// Writes into the caller's buffer through ref and also returns it. Because InputBuffer is
        /// a struct, the return value is a separate copy, so later edits to one do not change the
        /// other.
        /// </summary>
        public InputBuffer PollInputs(ref InputBuffer inputBuffer)
        {
            inputBuffer.jumpButtonNew = gameInput.GetButtonNew(JumpActionId);
            inputBuffer.jumpButtonHeld = gameInput.GetButtonHeld(JumpActionId);

            inputBuffer.sprayButtonHeldPrevFrame = gameInput.GetButtonHeldPrevFrame(SprayActionId);
            inputBuffer.sprayButtonHeld = gameInput.GetButtonHeld(SprayActionId);
            inputBuffer.sprayButtonNew = gameInput.GetButtonNew(SprayActionId);

            inputBuffer.boostButtonHeld = gameInput.GetButtonHeld(BoostActionId);
            inputBuffer.boostButtonNew = gameInput.GetButtonNew(BoostActionId);

            inputBuffer.trick1ButtonHeld = gameInput.GetButtonHeld(Trick1ActionId);
            inputBuffer.trick1ButtonNew = gameInput.GetButtonNew(Trick1ActionId);
            inputBuffer.trick2ButtonHeld = gameInput.GetButtonHeld(Trick2ActionId);
            inputBuffer.trick2ButtonNew = gameInput.GetButtonNew(Trick2ActionId);
            inputBuffer.trick3ButtonHeld = gameInput.GetButtonHeld(Trick3ActionId);
            inputBuffer.trick3ButtonNew = gameInput.GetButtonNew(Trick3ActionId);

            inputBuffer.switchStyleButtonHeld = gameInput.GetButtonHeld(SwitchStyleActionId);
            inputBuffer.switchStyleButtonNew = gameInput.GetButtonNew(SwitchStyleActionId);

            inputBuffer.slideButtonHeld = gameInput.GetButtonHeld(SlideActionId);
            inputBuffer.slideButtonNew = gameInput.GetButtonNew(SlideActionId);

            inputBuffer.danceButtonHeld = gameInput.GetButtonHeld(DanceActionId);
            inputBuffer.danceButtonNew = gameInput.GetButtonNew(DanceActionId);

            inputBuffer.walkButtonHeld = gameInput.GetButtonHeld(WalkActionId);
            inputBuffer.walkButtonNew = gameInput.GetButtonNew(WalkActionId);

            inputBuffer.moveAxisX = gameInput.GetAxis(HorizontalActionId);
            inputBuffer.moveAxisY = gameInput.GetAxis(VerticalActionId);

            return inputBuffer;
        }
        #endregion

        #region 15cfb09a-222f-4fe6-8fc5-8839ac16fcc7
        private void Awake()
        {
            gameInput = Core.Instance.GameInput;
        }
        #endregion

        /// <summary>
        /// Action ids are used only as arguments to GameInput and are not contiguous.
        /// </summary>
        private const Int32 HorizontalActionId = 5;
        private const Int32 VerticalActionId = 6;
        private const Int32 JumpActionId = 7;
        private const Int32 SlideActionId = 8;
        private const Int32 SprayActionId = 10;
        private const Int32 SwitchStyleActionId = 11;
        private const Int32 Trick2ActionId = 12;
        private const Int32 Trick1ActionId = 15;
        private const Int32 WalkActionId = 16;
        private const Int32 DanceActionId = 17;
        private const Int32 BoostActionId = 18;
        private const Int32 Trick3ActionId = 65;

        private GameInput gameInput = null;
    }
}
