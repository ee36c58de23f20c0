/*
 * Gives input code compile-time ints to pass to Rewired's per-player queries such as GetButton and
 * GetAxis, so each action is written once here instead of as a bare number at every call site.
 */
namespace RewiredConsts
{
    /// <summary>
    /// The ids of the project's Rewired actions, each constant named as its action. The numbers are
    /// the ones the game's code reads (for example UserInputHandler's 7 for jumping).
    /// </summary>
    public static class Action
    {
        /// <summary>
        /// Ids 0 to 33 are consecutive.
        /// </summary>
        public const int UIHorizontal = 0;
        public const int UIVertical = 1;
        public const int AcceptMenu = 2;
        public const int CancelMenu = 3;
        public const int SkipSequence = 4;
        public const int MoveHorizontal = 5;
        public const int MoveVertical = 6;
        public const int Jump = 7;
        public const int Slide = 8;
        public const int Pause = 9;
        public const int Spray = 10;
        public const int SwitchStyle = 11;
        public const int Trick2 = 12;
        public const int LookHorizontal = 13;
        public const int LookVertical = 14;
        public const int Trick1 = 15;
        public const int Walk = 16;
        public const int Dance = 17;
        public const int Boost = 18;
        public const int PhotoView = 19;
        public const int PhotoBack = 20;
        public const int PhoneUp = 21;
        public const int UISubmit = 22;
        public const int UICancelOrBack = 23;
        public const int Pause2 = 24;
        public const int MenuOption1 = 25;
        public const int MenuOption2 = 26;
        public const int MenuOption3 = 27;
        public const int MenuOption4 = 28;
        public const int PhoneRight = 29;
        public const int DebugMenuScroll = 30;
        public const int DebugMenuScrollToTop = 31;
        public const int DebugMenuScrollToBottom = 32;
        public const int DevLoadNextSceneBundle = 33;
        /// <summary>
        /// From here the ids have gaps (45, 47, 54 and so on), so they cannot serve as the indices
        /// of a dense array.
        /// </summary>
        public const int MenuLeft = 45;
        public const int MenuRight = 47;
        public const int GraffitiCancel = 54;
        public const int CancelBinding = 55;
        public const int PhoneDown = 56;
        public const int PhoneLeft = 57;
        public const int PhotoDelete = 59;
        /// <summary>
        /// A separate action from SkipSequence (4), so each can be bound and read on its own;
        /// DanceHold (66) stands to Dance (17) the same way.
        /// </summary>
        public const int SkipSequenceHold = 64;
        public const int Trick3 = 65;
        public const int DanceHold = 66;
        public const int PauseZoom = 67;
        public const int PauseRotateX = 68;
        public const int PauseRotateY = 69;
    }
}
