/*
 * Shows one graffiti entry on the phone: its title, artist and size letter, its texture sized to
 * that size's frame, and a matching set of target markers. Awake must run before Show, because it
 * builds the image-size table and a pool of seven stripes. When the entry has a combo, ShowCombo
 * reads the combo's numeric value as a sequence of target indices. It then plays an endless
 * DOTween sequence that draws a stripe between each pair of consecutive targets. Show and Hide
 * animate the panel's scale in and out.
 */
using DG.Tweening;
using Reptile.Phone;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Reptile
{
	public class GraffitiInfoPanel : MonoBehaviour
	{
		[Space(5f)]
		[SerializeField]
		private RawImage m_GraffitiImage;

		[SerializeField]
		private TextMeshProUGUI m_TitleLabel;

		[SerializeField]
		private TextMeshProUGUI m_ArtistLabel;

		[SerializeField]
		private GameObject m_StripePrefab;

		[SerializeField]
		private TextMeshProUGUI sizeMarkerText;

		[SerializeField]
		private GraffitiInfoPanelTargetSet[] targetSets;

		/// <summary>
		/// Index of the target set currently shown, or -1 after a size-0 entry, which has no set.
		/// </summary>
		private int lastActiveSet;

		private AnimatedStripe[] stripes;

		/// <summary>
		/// Frame size in UI units, indexed by the size's int value from 0 to 3.
		/// </summary>
		private Vector2[] imageSizes;

		private Sequence comboAnimation;

		private void Awake()
		{
			for (int i = 0; i < targetSets.Length; i++)
			{
				targetSets[i].Initalize();
				targetSets[i].gameObject.SetActive(false);
			}
			lastActiveSet = 0;
			imageSizes = new Vector2[4]
			{
				new Vector2(500f, 500f),
				new Vector2(500f, 500f),
				new Vector2(1000f, 500f),
				new Vector2(1024f, 256f)
			};
			int stripeCount = 7;
			// Stripes are created once under a child named Stripes and reused by every combo.
			Transform stripesParent = base.transform.Find("Stripes");
			stripes = new AnimatedStripe[stripeCount];
			for (int j = 0; j < stripes.Length; j++)
			{
				GameObject stripeObject = Object.Instantiate(m_StripePrefab, stripesParent);
				stripeObject.SetActive(value: false);
				stripes[j] = stripeObject.GetComponent<AnimatedStripe>();
			}
		}

		private void OnDestroy()
		{
			if (comboAnimation != null && comboAnimation.active)
			{
				comboAnimation.Kill();
			}
		}

		public void Show(GraffitiAppEntry content)
		{
			m_TitleLabel.text = content.Title;
			m_ArtistLabel.text = content.Artist;
			switch (content.Size)
			{
				case GraffitiSize.S:
					{
						sizeMarkerText.text = "S";
						break;
					}
				case GraffitiSize.M:
					{
						sizeMarkerText.text = "M";
						break;
					}
				case GraffitiSize.L:
					{
						sizeMarkerText.text = "L";
						break;
					}
				case GraffitiSize.XL:
					{
						sizeMarkerText.text = "XL";
						break;
					}
			}
			m_GraffitiImage.texture = content.GraffitiTexture;
			int sizeIndex = (int)content.Size;
			m_GraffitiImage.rectTransform.sizeDelta = imageSizes[sizeIndex];
			// Target sets start at size 1, and size 3 already uses all 7 stripes. Size 0 (the tag)
			// has no target set.
			int targetSetIndex = sizeIndex - 1;
			// The -1 check skips deactivation when the previous entry had no set, which avoids a
			// negative index.
			if (lastActiveSet != targetSetIndex && lastActiveSet != -1)
			{
				targetSets[lastActiveSet].gameObject.SetActive(value: false);
			}
			if (targetSetIndex >= 0)
			{
				targetSets[targetSetIndex].gameObject.SetActive(value: true);
			}
			lastActiveSet = targetSetIndex;
			// The stripe count is 4 plus the size value: size 0 gives 4 and size 3 gives all 7.
			// Stripes past that count are hidden from the end down.
			int usedStripeCount = stripes.Length - (3 - sizeIndex);
			for (int stripeIndex = stripes.Length - 1; stripeIndex >= usedStripeCount; stripeIndex--)
			{
				stripes[stripeIndex].gameObject.SetActive(false);
			}
			if (content.Combos != GraffitiArt.Combos.NONE)
			{
				ShowCombo(content, usedStripeCount);
			}
			transform.DOScale(1f, 0.15f).SetEase(Ease.OutBack);
		}

		public void ShowCombo(GraffitiAppEntry currentEntry, int currentTargetsLength)
		{
			// The combo value's decimal digits become target indices, most significant digit
			// first. For example, value 2031 with 4 targets gives the order 2,0,3,1, and a value
			// with fewer digits is padded with leading zeros.
			int comboDigits = (int)currentEntry.Combos;
			int[] targetOrder = new int[currentTargetsLength];
			for (int digitIndex = currentTargetsLength - 1; digitIndex >= 0; digitIndex--)
			{
				targetOrder[digitIndex] = comboDigits % 10;
				comboDigits /= 10;
			}
			if (comboAnimation != null && comboAnimation.active)
			{
				comboAnimation.Kill();
			}
			comboAnimation = DOTween.Sequence();
			// -1 loops forever, until Hide, OnDestroy or the next combo kills the sequence.
			comboAnimation.SetLoops(-1);
			Image[] targets = targetSets[(int)(currentEntry.Size - 1)].Targets;
			for (int i = 0; i < currentTargetsLength; i++)
			{
				Vector2 fromPosition = targets[targetOrder[i]].rectTransform.anchoredPosition;
				// The index wraps, so the last stripe joins the final target back to the first and
				// closes the shape.
				Vector2 toPosition = targets[targetOrder[(i + 1) % currentTargetsLength]].rectTransform.anchoredPosition;
				RectTransform stripeRect = stripes[i].RectTransform();
				stripeRect.anchoredPosition = fromPosition;
				stripeRect.localScale = Vector3.one;
				stripeRect.sizeDelta = new Vector2(0f, stripeRect.sizeDelta.y);
				// Up is the segment turned 90 degrees about z, which lays the stripe's local x
				// axis along the segment, so its width runs from one target toward the next.
				stripeRect.rotation = Quaternion.LookRotation(Vector3.forward, Quaternion.Euler(0f, 0f, 90f) * (toPosition - fromPosition));
				Vector2 stripeSize = new Vector2(Vector2.Distance(fromPosition, toPosition), stripeRect.sizeDelta.y);
				stripes[i].gameObject.SetActive(true);
				stripes[i].UpdateStripeSize(stripeSize);
				// Each stripe grows from zero width to full length in 0.25 s, followed by a 0.25 s
				// pause before the next stripe starts.
				comboAnimation.Append(stripeRect.DOSizeDelta(stripeSize, 0.25f));
				comboAnimation.AppendInterval(0.25f);
			}
		}

		public void Hide()
		{
			if (comboAnimation != null && comboAnimation.active)
			{
				comboAnimation.Kill();
			}
			transform.DOScale(0f, 0.15f).SetEase(Ease.OutBack);
		}
	}
}
