/*
 * Drives screen-wide presentation effects with DOTween: a full-screen color fade, letterbox bars
 * at the top and bottom, side bars and a skip prompt. Init must run first, because it records the
 * bars' starting widths and collapses the bars, and later bar tweens reuse those widths. Every
 * fade entry point stops the running fade coroutine and kills the active fade tween before it
 * starts a new one, so only one fade drives the image at a time. FadeTo stores the color each fade
 * heads to in currentFadeColor, and the next fade starts from that color. Timed in-and-out effects
 * run as coroutines that wait in scaled time between two tweens.
 */
using System.Collections;
using DG.Tweening;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
	public class EffectsUI : MonoBehaviour
	{
		[SerializeField]
		internal Image fullScreenFade;

		[SerializeField]
		private RectTransform topBar;
		[SerializeField]
		private RectTransform bottomBar;
		[SerializeField]
		private GameObject leftBar;
		[SerializeField]
		private GameObject rightBar;
		[SerializeField]
		private TextMeshProUGUI skipText;
		[SerializeField]
		private AnimationCurve fadeCurve;

		/// <summary>
		/// niceClear keeps niceBlack's RGB with zero alpha, so fading between the two changes only
		/// opacity, not hue.
		/// </summary>
		public static readonly Color niceBlack = new Color(.05f, .05f, .05f, 1);
		public static readonly Color niceClear = new Color(.05f, .05f, .05f, 0);
		/// <summary>
		/// Holds the target of the latest fade. It is set as soon as a fade begins, not when the
		/// fade finishes, and FadeTo snaps the image to it before tweening.
		/// </summary>
		internal Color currentFadeColor = niceClear;

		public bool IsShowingFade { get { return fadeCoroutine != null; } }
		public bool IsAnimatingBars { get { return showBarsCoroutine != null; } }

		public const float BARS_DEFAULT_HEIGHT = 150f;
		public const float BARS_OFFSET = 200f;
		private const float BARS_HIDDEN_HEIGHT = 0f;

		/// <summary>
		/// Only the x components are reused, so bar widths stay fixed while tweens change the
		/// height.
		/// </summary>
		private Vector2 initialTopBarSizeDelta;
		private Vector2 initialBottomBarSizeDelta;

		private Coroutine fadeCoroutine;
		private Coroutine showBarsCoroutine;
		private Tween fadeTween;
		private Sequence lastBarSequence;

		public void Init()
		{
			gameObject.SetActive(true);

			fullScreenFade.gameObject.SetActive(false);
			initialTopBarSizeDelta = topBar.sizeDelta;
			initialBottomBarSizeDelta = bottomBar.sizeDelta;
			// Collapses both bars to a height of -BARS_OFFSET, the same value that a hide (size 0)
			// tweens to.
			topBar.sizeDelta = new Vector2(initialTopBarSizeDelta.x, -BARS_OFFSET);
			bottomBar.sizeDelta = new Vector2(initialBottomBarSizeDelta.x, -BARS_OFFSET);

			HideVerticalBars();
			skipText.gameObject.SetActive(false);
		}

		public void KillFadeTween()
		{
			if(fadeTween != null)
				fadeTween.Kill();
		}

		/// <summary>
		/// Tween a fade to black, black means the gamestate might as well not be running.
		/// </summary>
		public Tween FadeToBlack(float duration)
		{
			if(fadeCoroutine != null)
				StopCoroutine(fadeCoroutine);

			if(fadeTween != null && fadeTween.IsActive())
				fadeTween.Kill();

			Tween tween = FadeTo(niceBlack, duration);

			return tween;
		}

		/// <summary>
		/// Tween a fade to opaque, opaque means the scene underneath is visible.
		/// </summary>
		public Tween FadeOpen(float duration)
		{
			if(fadeCoroutine != null)
				StopCoroutine(fadeCoroutine);

			if(fadeTween != null && fadeTween.IsActive())
				fadeTween.Kill();

			Tween tween = FadeTo(niceClear, duration);

			return tween;
		}

		/// <summary>
		/// Tween a fade to full, then after the specified time interval tween back to full opaque.
		/// </summary>
		public void FadeInAndOut(float durationIn, float durationStay, float durationOut, Color color, UpdateType updateType = UpdateType.Manual)
		{
			if(fadeCoroutine != null)
				StopCoroutine(fadeCoroutine);

			if(fadeTween != null && fadeTween.IsActive())
				fadeTween.Kill();

			fadeCoroutine = StartCoroutine(FadeInAndOutRoutine(durationIn, durationStay, durationOut, color, updateType));
		}

		public void FadeInAndOutBlack(float durationIn, float durationStay, float durationOut, UpdateType updateType = UpdateType.Manual)
		{
			if(fadeCoroutine != null)
				StopCoroutine(fadeCoroutine);

			if(fadeTween != null && fadeTween.IsActive())
				fadeTween.Kill();

			fadeCoroutine = StartCoroutine(FadeInAndOutRoutine(durationIn, durationStay, durationOut, niceBlack, updateType));
		}

		public void FullBlackToFadeOut(float durationStay, float durationOut, UpdateType updateType = UpdateType.Manual)
		{
			if(fadeCoroutine != null)
				StopCoroutine(fadeCoroutine);

			if(fadeTween != null && fadeTween.IsActive())
				fadeTween.Kill();

			fadeCoroutine = StartCoroutine(FullToFadeOutRoutine(durationStay, durationOut, niceBlack, updateType));
		}

		public bool IsFadedToColor(Color fadeColor)
		{
			// Both colors are checked because currentFadeColor changes when a fade starts, while
			// the image color reaches fadeColor only as the tween ends.
			return fullScreenFade.gameObject.activeInHierarchy && currentFadeColor == fadeColor && fullScreenFade.color == fadeColor;
		}

		public Sequence HideBars(float duration, UpdateType updateType = UpdateType.Manual)
		{
			return ShowBars(duration, BARS_HIDDEN_HEIGHT, updateType);
		}

		public Sequence ShowBars(float comeInDuration, float size = BARS_DEFAULT_HEIGHT, UpdateType updateType = UpdateType.Manual)
		{
			Sequence sequence = ShowBarsOfColor(niceBlack, comeInDuration, size, updateType);

			// The previously tracked sequence is killed only after the new one is built, so
			// ShowBars and HideBars cancel each other. Sequences started by ShowBarsInAndOut are
			// not tracked here.
			if(lastBarSequence != null)
				lastBarSequence.Kill();

			lastBarSequence = sequence;

			return sequence;
		}

		public void ShowBarsInAndOut(float durationIn, float durationStay, float durationOut, UpdateType updateType = UpdateType.Manual)
		{
			if(showBarsCoroutine != null)
				StopCoroutine(showBarsCoroutine);

			showBarsCoroutine = StartCoroutine(ShowBarsInAndOutRoutine(durationIn, durationStay, durationOut, updateType));
		}

		public Sequence ShowBarsOfColor(Color color, float comeInDuration, float size, UpdateType updateType)
		{
			float offset = 0f;
			// Sizes at or below zero mean fully hidden. HideBars gives 0 - 200 = -200, which
			// matches Init, and ShowBars with the default size gives 150 - 0 = 150.
			if(size <= 0)
			{
				offset = BARS_OFFSET;
			}

			Image topBarImage = topBar.GetComponent<Image>();
			Image bottomBarImage = bottomBar.GetComponent<Image>();

			Sequence sequence = DOTween.Sequence();

			// UpdateType.Manual, the default across this class, advances a tween only when
			// DOTween.ManualUpdate is called.
			sequence.SetUpdate(updateType);

			float yPercent = size - offset;

			Vector2 newSizeDeltaTop = new Vector2(initialTopBarSizeDelta.x, yPercent);
			Vector2 newSizeDeltaBottom = new Vector2(initialBottomBarSizeDelta.x, yPercent);

			var tween1 = topBar.DOSizeDelta(newSizeDeltaTop, comeInDuration);
			var tween2 = bottomBar.DOSizeDelta(newSizeDeltaBottom, comeInDuration);
			var tween3 = topBarImage.DOColor(color, comeInDuration);
			var tween4 = bottomBarImage.DOColor(color, comeInDuration);

			// All four tweens are inserted at time 0, so size and color change together over
			// comeInDuration.
			sequence.Insert(0f, tween1);
			sequence.Insert(0f, tween3);
			sequence.Insert(0f, tween2);
			sequence.Insert(0f, tween4);

			sequence.PlayForward();

			return sequence;
		}

		public void ShowSkipText()
		{
			skipText.gameObject.SetActive(true);
		}

		public Tween FadeSkipIn(float duration, UpdateType updateType = UpdateType.Manual)
		{
			skipText.gameObject.SetActive(true);

			// Scales the duration by the alpha still to gain, so the fade keeps the same speed
			// when it starts partway: alpha 0.25 and duration 1 give 0.75 seconds.
			duration *= (1 - skipText.color.a);
			Tween tween = skipText.DOFade(1, duration);
			tween.SetUpdate(updateType);
			tween.SetAutoKill();
			tween.SetEase(fadeCurve);
			tween.PlayForward();

			return tween;
		}

		public Tween FadeSkipOut(float duration, UpdateType updateType = UpdateType.Manual)
		{
			// Uses the same scaling toward zero: alpha 0.25 and duration 1 give 0.25 seconds.
			duration *= skipText.color.a;
			Tween tween = skipText.DOFade(0, duration);
			tween.SetUpdate(updateType);
			tween.SetAutoKill();
			tween.SetEase(fadeCurve);
			tween.PlayForward();
			// Deactivates the text only after the fade completes, so it stays visible while
			// fading.
			tween.OnComplete(() => skipText.gameObject.SetActive(false));

			return tween;
		}

		public void ShowVerticalBars()
		{
			leftBar.SetActive(true);
			rightBar.SetActive(true);
		}

		public void HideVerticalBars()
		{
			leftBar.SetActive(false);
			rightBar.SetActive(false);
		}

		private Tween FadeTo(Color endColor, float duration, UpdateType updateType = UpdateType.Manual)
		{
			// Activates the image and snaps it to the last target, so a fade that was cut off
			// restarts from that target instead of from the mid-tween color.
			fullScreenFade.gameObject.SetActive(true);
			fullScreenFade.color = currentFadeColor;

			fadeTween = fullScreenFade.DOColor(endColor, duration);
			fadeTween.SetUpdate(updateType);
			fadeTween.SetAutoKill();
			fadeTween.SetEase(fadeCurve);
			fadeTween.PlayForward();

			currentFadeColor = endColor;

			return fadeTween;
		}

		private IEnumerator FadeInAndOutRoutine(float durationIn, float durationStay, float durationOut, Color color, UpdateType updateType = UpdateType.Manual)
		{
			FadeTo(color, durationIn, updateType);
			// Waiting durationIn + durationStay makes the hold begin after the fade-in ends: with
			// 0.5, 1 and 0.5, the clear fade starts 1.5 seconds after the call.
			yield return new WaitForSeconds(durationIn + durationStay);
			FadeTo(niceClear, durationOut, updateType);

			// Cleared at the end so IsShowingFade turns false once the fade-out has been started.
			fadeCoroutine = null;
		}

		private IEnumerator FullToFadeOutRoutine(float durationStay, float durationOut, Color color, UpdateType updateType = UpdateType.Manual)
		{
			fullScreenFade.gameObject.SetActive(true);
			// Snaps straight to the color with no fade-in, and also sets currentFadeColor so the
			// later fade starts from it.
			fullScreenFade.color = currentFadeColor = color;
			yield return new WaitForSeconds(durationStay);
			FadeTo(niceClear, durationOut, updateType);

			fadeCoroutine = null;
		}

		private IEnumerator ShowBarsInAndOutRoutine(float durationIn, float durationStay, float durationOut, UpdateType updateType = UpdateType.Manual)
		{
			// Uses a fixed height of 100 instead of BARS_DEFAULT_HEIGHT, then tweens to the hidden
			// height after the hold.
			ShowBarsOfColor(niceBlack, durationIn, 100f, updateType);
			yield return new WaitForSeconds(durationIn + durationStay);
			ShowBarsOfColor(niceBlack, durationOut, BARS_HIDDEN_HEIGHT, updateType);

			showBarsCoroutine = null;
		}
	}
}
