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

		private int lastActiveSet;

		private AnimatedStripe[] stripes;

		private Vector2[] imageSizes;

		private Sequence comboAnimation;

		/// <summary>
		/// Stripes are pooled once. Size 3 uses all 7, one stripe per combo segment.
		/// </summary>
		private void Awake()
		{
			for (int i = 0; i < targetSets.Length; i++)
			{
				targetSets[i].Initalize();
				targetSets[i].gameObject.SetActive(false);
			}
			lastActiveSet = 0;
			// One image box per (int)GraffitiSize, so the enum's integer values index this array.
			imageSizes = new Vector2[4]
			{
				new Vector2(500f, 500f),
				new Vector2(500f, 500f),
				new Vector2(1000f, 500f),
				new Vector2(1024f, 256f)
			};
			int num = 7;
			Transform transform = base.transform.Find("Stripes");
			stripes = new AnimatedStripe[num];
			for (int j = 0; j < stripes.Length; j++)
			{
				GameObject obj = Object.Instantiate(m_StripePrefab, transform);
				obj.SetActive(value: false);
				stripes[j] = obj.GetComponent<AnimatedStripe>();
			}
		}

		/// <summary>
		/// The combo sequence loops forever and would keep tweening these stripes after the panel
		/// is gone.
		/// </summary>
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
			int num = (int)content.Size;
			m_GraffitiImage.rectTransform.sizeDelta = imageSizes[num];
			// (int)Size must be 1 to 3. Target sets start at size 1, and size 3 already uses all 7
			// stripes.
			int num2 = num - 1;
			if (lastActiveSet != num2 && lastActiveSet != -1)
			{
				targetSets[lastActiveSet].gameObject.SetActive(value: false);
			}
			targetSets[num2].gameObject.SetActive(value: true);
			lastActiveSet = num2;
			// Combo length is 4 + size. For example, size 2 uses 6 stripes and hides stripe 6.
			int num3 = stripes.Length - (3 - num);
			for (int num4 = stripes.Length - 1; num4 >= num3; num4--)
			{
				stripes[num4].gameObject.SetActive(false);
			}
			targetSets[num2].gameObject.SetActive(value: true);
			if (content.Combos != GraffitiArt.Combos.NONE)
			{
				ShowCombo(content, num3);
			}
			transform.DOScale(1f, 0.15f).SetEase(Ease.OutBack);
		}

		public void ShowCombo(GraffitiAppEntry currentEntry, int currentTargetsLength)
		{
			int num = (int)currentEntry.Combos;
			// Combos is read as decimal digits, most significant first, and each digit is a target
			// index. For example, 1234 over 5 targets gives 0,1,2,3,4.
			int[] array = new int[currentTargetsLength];
			for (int num2 = currentTargetsLength - 1; num2 >= 0; num2--)
			{
				array[num2] = num % 10;
				num /= 10;
			}
			// Only one sequence may drive the stripes, so the previous one is killed first.
			if (comboAnimation != null && comboAnimation.active)
			{
				comboAnimation.Kill();
			}
			comboAnimation = DOTween.Sequence();
			// -1 loops forever. Hide and OnDestroy are what stop it.
			comboAnimation.SetLoops(-1);
			Image[] targets = targetSets[(int)(currentEntry.Size - 1)].Targets;
			for (int i = 0; i < currentTargetsLength; i++)
			{
				Vector2 anchoredPosition = targets[array[i]].rectTransform.anchoredPosition;
				// The modulo closes the path, so the last stripe runs back to the first target.
				Vector2 anchoredPosition2 = targets[array[(i + 1) % currentTargetsLength]].rectTransform.anchoredPosition;
				RectTransform rectTransform = stripes[i].RectTransform();
				rectTransform.anchoredPosition = anchoredPosition;
				rectTransform.localScale = Vector3.one;
				// Width starts at 0 so each stripe grows out from its start target.
				rectTransform.sizeDelta = new Vector2(0f, rectTransform.sizeDelta.y);
				// Up is the segment turned 90°, which points the stripe's local x along the
				// segment.
				rectTransform.rotation = Quaternion.LookRotation(Vector3.forward, Quaternion.Euler(0f, 0f, 90f) * (anchoredPosition2 - anchoredPosition));
				Vector2 vector = new Vector2(Vector2.Distance(anchoredPosition, anchoredPosition2), rectTransform.sizeDelta.y);
				stripes[i].gameObject.SetActive(true);
				stripes[i].UpdateStripeSize(vector);
				comboAnimation.Append(rectTransform.DOSizeDelta(vector, 0.25f));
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
