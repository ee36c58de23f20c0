namespace Reptile
{
    /// <summary>
    /// The Rewired action ids the player can rebind and that menus show glyphs for; named in
    /// [ActionIdProperty] on the action id fields of the options rows and glyph components.
    /// </summary>
    public static class TRInputId
    {
        public const int MoveHorizontal = RewiredConsts.Action.MoveHorizontal;
        public const int MoveVertical = RewiredConsts.Action.MoveVertical;
        public const int Jump = RewiredConsts.Action.Jump;
        public const int Slide = RewiredConsts.Action.Slide;
        public const int Spray = RewiredConsts.Action.Spray;
        public const int SwitchStyle = RewiredConsts.Action.SwitchStyle;
        public const int Trick1 = RewiredConsts.Action.Trick1;
        public const int Trick2 = RewiredConsts.Action.Trick2;
        public const int Trick3 = RewiredConsts.Action.Trick3;
        public const int Walk = RewiredConsts.Action.Walk;
        public const int Dance = RewiredConsts.Action.Dance;
        public const int Boost = RewiredConsts.Action.Boost;
        public const int PhoneUp = RewiredConsts.Action.PhoneUp;
        public const int PhoneDown = RewiredConsts.Action.PhoneDown;
        public const int PhoneLeft = RewiredConsts.Action.PhoneLeft;
        public const int PhoneRight = RewiredConsts.Action.PhoneRight;
    }
}
