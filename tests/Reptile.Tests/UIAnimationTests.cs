/*
 * Runs UI transitions frame by frame on Engine, with no game session. One test drives a
 * UIAnimationController over a child DOTweenAnimation fade, forward and then back. The other
 * drives EffectsUI's full-screen flash on an Image placed in its private field. Run advances time
 * in 60 fps steps, and the checks fall mid-tween and at the end.
 */
using System.Reflection;
using DG.Tweening;
using DG.Tweening.Core;
using Reptile;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>Menu transitions (UIAnimationController over DOTweenAnimation) and screen fades (EffectsUI).</summary>
    public class UIAnimationTests
    {
        private const float Frame = 1f / 60f;

        private static void Run(float seconds)
        {
            // Steps about seconds * 60 frames. Because floats accumulate, a count can be off by
            // one frame.
            for (float t = 0f; t < seconds; t += Frame)
            {
                Engine.Step(Frame);
            }
        }

        [Fact]
        public void MenuTransitionPlaysForwardThenBackAndSignalsEachEnd()
        {
            Engine.Reset();
            GameObject menu = new GameObject("OptionsMenu");
            menu.AddComponent<CanvasGroup>();
            GameObject panel = new GameObject("Panel");
            panel.transform.SetParent(menu.transform);
            CanvasGroup group = panel.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            // Fades the panel's alpha from 0 to 1 over 0.3 s. autoPlay off leaves starting to the
            // controller; autoKill off keeps the tween so it can play backward.
            DOTweenAnimation fade = panel.AddComponent<DOTweenAnimation>();
            fade.animationType = DOTweenAnimationType.Fade;
            fade.endValueFloat = 1f;
            fade.duration = 0.3f;
            fade.autoPlay = false;
            fade.autoKill = false;
            UIAnimationController controller = menu.AddComponent<UIAnimationController>();
            int ended = 0;
            controller.OnAnimationEnded += () => ended++;

            controller.PlayAnimation();
            // At 0.15 s, half of the 0.3 s tween, the alpha must sit strictly between 0 and 1.
            Run(0.15f);
            Assert.True(controller.IsPlayingAnimation);
            Assert.InRange(group.alpha, 0.01f, 0.99f);
            Run(0.3f);
            Assert.Equal(1f, group.alpha);
            Assert.Equal(1, ended);
            Assert.False(controller.IsPlayingAnimation);

            // 0.4 s is more than the 0.3 s tween, so the reverse play must be back at 0 and signal
            // its end.
            controller.PlayAnimationBackward();
            Run(0.4f);
            Assert.Equal(0f, group.alpha);
            Assert.Equal(2, ended);
            Assert.False(controller.IsPlayingAnimation);
        }

        [Fact]
        public void FlashFadesToBlackHoldsThenOpensAgain()
        {
            Engine.Reset();
            GameObject fadeObject = new GameObject("FullScreenFade");
            Image image = fadeObject.AddComponent<Image>();
            EffectsUI effects = new GameObject("Effects").AddComponent<EffectsUI>();
            // The fade Image goes into EffectsUI's private fullScreenFade field by reflection.
            typeof(EffectsUI).GetField("fullScreenFade", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(effects, image);

            // 0.2 s in, a 0.1 s hold, 0.2 s out. At 0.25 s the fade is black; at 0.35 s it is
            // fading out, already no longer showing and partly clear; at 0.55 s it is clear.
            effects.FadeInAndOutBlack(0.2f, 0.1f, 0.2f, UpdateType.Normal);
            Assert.True(effects.IsShowingFade);
            Run(0.25f);
            Assert.True(effects.IsFadedToColor(EffectsUI.niceBlack));
            Run(0.1f);
            Assert.False(effects.IsShowingFade);
            Assert.InRange(image.color.a, 0.01f, 0.99f);
            Run(0.2f);
            Assert.True(effects.IsFadedToColor(EffectsUI.niceClear));
        }
    }
}
