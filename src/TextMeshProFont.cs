/*
 * Bundles a TextMeshPro font asset and its material with the language they serve, exposed
 * read-only for code that picks a font by language.
 */
using TMPro;
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(fileName = "TextMeshProFont", menuName = "Reptile/Localization/TextMeshPro Font", order = 4)]
    public class TextMeshProFont : ScriptableObject
    {
        [SerializeField] private SystemLanguage language = default;
        [SerializeField] private TMP_FontAsset fontAsset = null;
        [SerializeField] private Material fontMaterial = null;

        public TMP_FontAsset FontAsset => fontAsset;

        public Material FontMaterial => fontMaterial;

        public SystemLanguage Language => language;

    }

}
