using Reptile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Host
{
    /// <summary>The intro, main menu and credits scenes.</summary>
    public static class Scenes
    {
        /// <summary>Length of the credits video.</summary>
        public const float CreditsSeconds = 20f;

        /// <summary>The title: logos, then the splash with its "press any key" text.</summary>
        public static void BuildIntro()
        {
            GameObject root = Ui.Canvas("IntroUI");
            SplashScreen splash = root.AddComponent<SplashScreen>();
            GameObject logos = Ui.Node("Logos", root.transform);
            GameObject container = Ui.Node("Splash", root.transform);
            GameObject textContainer = Ui.Node("IntroText", container.transform);
            // SplashScreen localizes the key it finds in the text; the label's add-on holds the same key.
            TextMeshProUGUI text = Ui.Label("PressAnyKey", textContainer.transform, "SPLASH_PRESS_ANY_KEY");
            Serialized.Set(splash,
                "introTextField", text,
                "introTextFieldLocalization", text.GetComponent<TMProLocalizationAddOn>(),
                "introTextContainer", textContainer,
                "logoContainer", logos,
                "splashScreenContainer", container,
                "splashScreenFadeInImage", Ui.Add<Image>("FadeIn", container.transform),
                "splashScreenFadeOutImage", Ui.Add<Image>("FadeOut", container.transform),
                "logoFadeInAnimation", Ui.Animation("LogoFadeIn", logos.transform),
                "logoFadeOutAnimation", Ui.Animation("LogoFadeOut", logos.transform),
                "splashScreenFadeInAnimation", Ui.Animation("SplashFadeIn", container.transform),
                "splashScreenFadeOutAnimation", Ui.Animation("SplashFadeOut", container.transform));
            Serialized.Fill(splash);
        }

        /// <summary>The main menu scene holds only its backdrop; the menus are the UIManager's.</summary>
        public static void BuildMainMenu()
        {
            new GameObject("MainMenuBackdrop").AddComponent<Camera>();
        }

        /// <summary>The credits: a video whose frames time the entries read from the credits sheet.</summary>
        public static void BuildCredits()
        {
            GameObject root = Ui.Canvas("CreditsUI");
            CreditsManager credits = root.AddComponent<CreditsManager>();
            VideoPlayer video = root.AddComponent<VideoPlayer>();
            video.clip = new VideoClip { name = "CreditsVideo", frameRate = 30.0, frameCount = (ulong)(CreditsSeconds * 30f) };
            video.playOnAwake = true;
            credits.videoPlayer = video;
            credits.textBox = Ui.Label("CreditsText", root.transform, null);
            credits.logoImage = Ui.Add<Image>("Logo", root.transform);
            credits.titlesColour = new Color32(255, 200, 0, 255);
            credits.startingDelay = 1f;
            credits.timeBetweenCredits = 2f;
            RectTransform[] positions = new RectTransform[7];
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = Ui.Node("Position" + i, root.transform).GetComponent<RectTransform>();
            }
            credits.availablePositions = positions;
            credits.spritesToUse = new[] { Art.Blank<Sprite>("Logo0"), Art.Blank<Sprite>("Logo1") };
        }
    }
}
