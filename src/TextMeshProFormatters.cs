/*
 * Provides the concrete TextMeshPro formatters that text matchers hand back through GetFormatter.
 * The bold and highlight formatters wrap text in a <b> tag or a yellow <color> tag, and the normal
 * formatter returns text untouched. The button glyph formatter replaces an input action name with
 * a <sprite> tag for the button currently bound to that action, falling back to the name or to
 * nothing when no binding or sprite exists.
 */
using System;
using System.Linq.Expressions;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Reptile
{
    public class TextMeshProBoldFormatter : ATextMeshProFormatter
    {
        private const String TEXT_MESH_PRO_BOLD_FORMAT = "<b>{0}</b>";

        protected override string CreateTag(string textToFormat)
        {
            return CreateBoldTag(textToFormat);
        }

        private String CreateBoldTag(String textToHighlight)
        {
            // For example, "Go" becomes "<b>Go</b>".
            return String.Format(TEXT_MESH_PRO_BOLD_FORMAT, textToHighlight);
        }
    }

    public class TextMeshProButtonGlyphFormatter : ATextMeshProFormatter
    {
        public const String TEXT_MESH_PRO_SPRITE_TAG = "<sprite index=\"{0}\">";

        private RewiredMappingHandler rewiredMappingHandler;
        private TextMeshProButtonSpriteHandler textMeshProButtonSpriteHandler;
        private GameInput gameInput;

        public TextMeshProButtonGlyphFormatter(GameInput gameInput, TextMeshProButtonSpriteHandler textMeshProButtonSpriteHandler)
        {
            this.rewiredMappingHandler = gameInput.RewiredMappingHandler;
            this.textMeshProButtonSpriteHandler = textMeshProButtonSpriteHandler;
            this.gameInput = gameInput;
        }

        /// <summary>
        /// Builds a glyph from a known element id and controller type, skipping the action lookup
        /// and the mouse conversion.
        /// </summary>
        public String CreateTagForControllerType(int elementId, ControllerType controllerType)
        {
            return CreateSpriteButtonGlyphTag(elementId, controllerType);
        }
        
        protected override string CreateTag(string actionName)
        {
            // The action name is lowercased before lookup, so "Jump" and "jump" find the same
            // mapping.
            ActionElementMap foundActionElementMap = rewiredMappingHandler.GetCurrentControllerActionElementMap(actionName.ToLower(), 0);

            if (foundActionElementMap == null)
            {
                // With no mapping, the text keeps the action name instead of a sprite.
                return HandleNoActionElementMapFound(actionName);
            }

            int spriteIndex = foundActionElementMap.elementIdentifierId;
            ControllerType controllerType = foundActionElementMap.controllerMap.controllerType;

            // Mouse bindings are shown with keyboard sprites: the element id is converted to a
            // keyboard sprite index and the type switched, so the existence check below uses the
            // keyboard set.
            if (controllerType == ControllerType.Mouse)
            {
                controllerType = ControllerType.Keyboard;
                spriteIndex = TextMeshProButtonSpriteHandler.ConvertMouseElementIdToKeyboardSpriteIndex(foundActionElementMap.elementIdentifierId);
            }

            return CreateSpriteButtonGlyphTag(spriteIndex, controllerType);
        }

        private String CreateSpriteButtonGlyphTag(int spriteIndex, ControllerType controllerType)
        {
            // If no sprite exists for that index and controller type, the glyph becomes an empty
            // string and drops out of the text.
            if (textMeshProButtonSpriteHandler.HasButtonGlyphSprite(spriteIndex, controllerType) == false)
            {
                return String.Empty;
            }
            
            return CreateButtonTag(spriteIndex);
        }

        private String CreateButtonTag(int spriteIndex)
        {
            // Only the index appears in the tag, so 12 gives <sprite index="12">; the controller
            // type affects only the existence check.
            return String.Format(TEXT_MESH_PRO_SPRITE_TAG, spriteIndex);
        }

        private String HandleNoActionElementMapFound(String actionName)
        {
            return actionName;
        }

       
    }
    
    public class TextMeshProHighlightFormatter : ATextMeshProFormatter
    {
        private const String TEXT_MESH_PRO_HIGHLIGHT_FORMAT = "<color=\"yellow\">{0}</color>";

        protected override string CreateTag(string textToFormat)
        {
            return CreateHighlightTag(textToFormat);
        }

        private String CreateHighlightTag(String textToHighlight)
        {
            // For example, "Go" becomes <color="yellow">Go</color>.
            return String.Format(TEXT_MESH_PRO_HIGHLIGHT_FORMAT, textToHighlight);
        }
    }

    /* Used in cases where hte text from Fods has to be overriden but does not require formatting. */
    public class TextMeshProNormalFormatter : ATextMeshProFormatter
    {
        protected override string CreateTag(string textToFormat)
        {
            return textToFormat;
        }
        
        // Does not insert a tag or type of text.
        
    }
}
