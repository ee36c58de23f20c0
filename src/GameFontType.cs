/*
 * Maps languages to fonts: GetFont returns the first entry in fonts whose Language matches, or
 * defaultFont when none does.
 */
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(order = 3, fileName = "GameFontType", menuName = "Reptile/Localization/Game font type")]
    public class GameFontType : ScriptableObject
    {
        [SerializeField]
        private TextMeshProFont defaultFont;

        [SerializeField]
        private TextMeshProFont[] fonts;
        
        public TextMeshProFont DefaultFont
        {
            get
            {
                return defaultFont;
            }
        }

        public TextMeshProFont GetFont(SystemLanguage language)
        {
            // Order matters when two entries share a language, because the earlier one wins.
            for (int i = 0; i < fonts.Length; i++)
            {
                if (fonts[i].Language == language)
                    return fonts[i];
            }

            return defaultFont;
        }
    }
}
