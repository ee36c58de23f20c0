using System;
using Reptile;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The stage menus that change what the player wears (the toilet's outfit menu, the style
    /// switch's gear skin menu, the cypher's character information) and the unlockables they list.
    /// </summary>
    public static class Wardrobe
    {
        /// <summary>The localized name every outfit and skin shows.</summary>
        private const string SkinName = "SKIN_DEFAULT";

        /// <summary>The characters the loaders and menus know: 0 to 25.</summary>
        private const int CharacterCount = 26;

        public static void Build(Transform parent)
        {
            OutfitUnlockable[] outfits = Outfits();
            Serialized.Set(Ui.Filled<CharacterSelectUI>("CharacterSelect", parent), "outfitUnlockables", outfits).gameObject.SetActive(false);

            // Each menu's first button is the one its Init copies for the others.
            StyleSwitchMenu style = Ui.Add<StyleSwitchMenu>("StyleSwitch", parent);
            Serialized.Set(style, "firstButton", Button(style.transform), "skateboardUnlockables", Skins(MoveStyle.SKATEBOARD),
                "bmxUnlockables", Skins(MoveStyle.BMX), "rollerSkatesUnlockables", Skins(MoveStyle.INLINE),
                "normalGameFontType", Ui.Fonts, "selectedGameFontType", Ui.Fonts);
            Serialized.Fill(style).gameObject.SetActive(false);

            OutfitSwitchMenu outfit = Ui.Add<OutfitSwitchMenu>("OutfitSwitch", parent);
            Serialized.Set(outfit, "firstButton", Button(outfit.transform), "outfitUnlockables", outfits,
                "normalGameFontType", Ui.Fonts, "selectedGameFontType", Ui.Fonts);
            Serialized.Fill(outfit).gameObject.SetActive(false);
        }

        private static GameObject Button(Transform menu)
        {
            return Ui.Control(typeof(MenuTimelineButton), "Button", Ui.Node("Buttons", menu).transform, 0, "???").gameObject;
        }

        /// <summary>Every character's four outfits; the first is worn from the start.</summary>
        private static OutfitUnlockable[] Outfits()
        {
            OutfitUnlockable[] outfits = new OutfitUnlockable[CharacterCount * CharacterConstructor.MAX_OUTFITS];
            for (int i = 0; i < outfits.Length; i++)
            {
                OutfitUnlockable outfit = CoreScene.Named<OutfitUnlockable>("Outfit" + i / CharacterConstructor.MAX_OUTFITS + "_" + i % CharacterConstructor.MAX_OUTFITS);
                outfit.Uid = outfit.name;
                outfit.character = (Characters)(i / CharacterConstructor.MAX_OUTFITS);
                outfit.outfitIndex = i % CharacterConstructor.MAX_OUTFITS;
                outfit.outfitName = SkinName;
                outfit.IsDefault = outfit.outfitIndex == 0;
                outfits[i] = outfit;
            }
            return outfits;
        }

        /// <summary>The move style's ten gear skins, each with the texture the move style loader loads for it; the first is used from the start.</summary>
        private static MoveStyleSkin[] Skins(MoveStyle style)
        {
            MoveStyleSkin[] skins = new MoveStyleSkin[CharacterConstructor.MAX_MOVESTYLE_SKINS];
            for (int i = 0; i < skins.Length; i++)
            {
                MoveStyleSkin skin = CoreScene.Named<MoveStyleSkin>(style + "Skin" + i);
                skin.Uid = skin.name;
                skin.Title = SkinName;
                skin.moveStyle = style;
                skin.skinTexture = Art.Blank<Texture>(style + MoveStyleLoader.MOVESTYLE_AFFIX + i);
                skin.IsDefault = i == 0;
                skins[i] = skin;
            }
            return skins;
        }
    }
}
