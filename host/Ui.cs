using System;
using Reptile;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Small builders for the UI objects the scenes and prefabs hold.</summary>
    public static class Ui
    {
        /// <summary>Vertical distance between laid-out buttons, so automatic navigation finds up and down.</summary>
        private const float RowHeight = 80f;

        /// <summary>The fonts every host-built label uses: one per language the game ships, plus a default.</summary>
        public static GameFontType Fonts { get; set; }

        public static GameObject Node(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        public static T Add<T>(string name, Transform parent) where T : Component
        {
            return Node(name, parent).AddComponent<T>();
        }

        public static Component Add(Type type, string name, Transform parent)
        {
            return Node(name, parent).AddComponent(type);
        }

        /// <summary>A component on a new child, its unset fields filled.</summary>
        public static T Filled<T>(string name, Transform parent) where T : Component
        {
            return Serialized.Fill(Add<T>(name, parent));
        }

        /// <summary>A root canvas, as each UI prefab has.</summary>
        public static GameObject Canvas(string name)
        {
            GameObject root = Node(name);
            root.AddComponent<Canvas>();
            root.AddComponent<CanvasGroup>();
            return root;
        }

        /// <summary>A text label whose key the localization add-on turns into text.</summary>
        public static TextMeshProUGUI Label(string name, Transform parent, string key, GroupOptions group = GroupOptions.Text)
        {
            TextMeshProUGUI text = Add<TextMeshProUGUI>(name, parent);
            // A label with no key starts empty, as a label left blank in the editor does.
            text.text = key ?? string.Empty;
            if (key != null)
            {
                TMProLocalizationAddOn addOn = text.gameObject.AddComponent<TMProLocalizationAddOn>();
                Serialized.Set(addOn, "localizationKey", key, "localizationGroup", group, "tmpComponent", text);
            }
            TMProFontLocalizer font = text.gameObject.AddComponent<TMProFontLocalizer>();
            Serialized.Set(font, "textMesh", text, "gameFontType", Fonts);
            return text;
        }

        /// <summary>
        /// A menu button at row <paramref name="row"/> with a localized label; the method (on the
        /// target, with the argument if given) is what the prefab wires to its delayed click.
        /// </summary>
        public static T MenuButton<T>(string name, Transform parent, int row, string key, UnityEngine.Object target = null, string method = null, object argument = null) where T : TextMeshProMenuButton
        {
            T button = (T)Control(typeof(T), name, parent, row, key);
            if (target != null)
            {
                Listen(button.onDelayedButtonClick, target, method, argument);
            }
            return button;
        }

        /// <summary>
        /// A control (button, slider, option button...) at row <paramref name="row"/> with its
        /// graphic and a localized label; a menu button's label also has its menu fonts.
        /// </summary>
        public static Selectable Control(Type type, string name, Transform parent, int row, string key, bool fill = true)
        {
            Selectable control = (Selectable)Node(name, parent).AddComponent(type);
            Place(control.transform, row);
            control.targetGraphic = control.gameObject.AddComponent<Image>();
            GameObject textObject = Label("Text", control.transform, key).gameObject;
            if (control is TextMeshProMenuButton button)
            {
                TextMeshProMenuButtonFont font = textObject.AddComponent<TextMeshProMenuButtonFont>();
                font.textMesh = textObject.GetComponent<TextMeshProUGUI>();
                font.defaultGameFontType = Fonts;
                font.highlightedGameFontType = Fonts;
                font.highlightedPressedGameFontType = Fonts;
                font.selectedColor = Color.white;
                font.deselectedColor = new Color(0.5f, 0.5f, 0.5f, 1f);
                button.onDelayedButtonClick = new TextMeshProMenuButton.DelayedButtonClick();
            }
            if (control is Slider slider)
            {
                // Sliders step in tenths: the game stores value / range.
                slider.maxValue = 10f;
                slider.wholeNumbers = true;
            }
            if (fill)
            {
                Serialized.Fill(control);
            }
            return control;
        }

        public static TextMeshProMenuButton MenuButton(string name, Transform parent, int row, string key, UnityEngine.Object target = null, string method = null, object argument = null)
        {
            return MenuButton<TextMeshProMenuButton>(name, parent, row, key, target, method, argument);
        }

        /// <summary>
        /// A listener as the editor saves it: a target and a method name (and argument), which an
        /// instantiated copy calls on its own copy of the target.
        /// </summary>
        public static void Listen(UnityEventBase unityEvent, UnityEngine.Object target, string method, object argument = null)
        {
            Serialized.Get<System.Collections.Generic.List<PersistentCall>>(unityEvent, "m_PersistentCalls").Add(new PersistentCall(target, method, argument));
        }

        /// <summary>Puts an element on a row of a vertical list.</summary>
        public static void Place(Transform element, int row, int column = 0)
        {
            element.localPosition = new Vector3(column * 400f, -row * RowHeight, 0f);
        }

        /// <summary>A transition animation with no tweens: it ends as soon as it plays.</summary>
        public static UIAnimationController Animation(string name, Transform parent)
        {
            GameObject go = Node(name, parent);
            go.AddComponent<CanvasGroup>();
            return go.AddComponent<UIAnimationController>();
        }

        /// <summary>The fields every menu controller has: its first button, type and default animation.</summary>
        public static T Menu<T>(T menu, GameObject firstButton, Menu menuType, bool allowPauseMenu = false) where T : AMenuController
        {
            Serialized.Set(menu, "firstMenuButton", firstButton, "menuType", menuType, "allowPauseMenu", allowPauseMenu,
                "defaultAnimation", Animation("DefaultAnimation", menu.transform), "menuAnimations", new UIAnimationController[0]);
            return menu;
        }

        public static GameFontType MakeFonts(params SystemLanguage[] languages)
        {
            GameFontType fonts = ScriptableObject.CreateInstance<GameFontType>();
            fonts.name = "GameFonts";
            TextMeshProFont[] perLanguage = Array.ConvertAll(languages, Font);
            Serialized.Set(fonts, "defaultFont", Font(SystemLanguage.English), "fonts", perLanguage);
            return fonts;
        }

        private static TextMeshProFont Font(SystemLanguage language)
        {
            TextMeshProFont font = ScriptableObject.CreateInstance<TextMeshProFont>();
            font.name = "Font" + language;
            Serialized.Set(font, "language", language, "fontAsset", Art.Blank<TMP_FontAsset>("Font" + language),
                "fontMaterial", Art.Blank<Material>("FontMaterial" + language));
            return font;
        }
    }
}
