/*
 * Animates the snapshot thumbnail that AppCamera spawns: it shows the photo at 0.65 scale, holds
 * for 0.6s, slides up to y 1600 and then destroys its own object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Reptile.Phone
{
	public class Pictureframe : MonoBehaviour
	{
		[SerializeField]
		private RawImage m_Picture;

		public void SetPicture(Texture2D picture)
		{
			m_Picture.texture = picture;
		}

		public void StartAnimation()
		{
			float i = Mathf.Sign(UnityEngine.Random.Range(-4, 4));

			Sequence photoSequence = DOTween.Sequence();

			// The scale has zero duration, so it applies at once and the ease has no effect.
			photoSequence
			.Append(transform.DOScale(0.65f, 0).SetEase(Ease.OutQuad))
			.AppendInterval(0.6f)
			.Append((transform as RectTransform).DOAnchorPosY(1600f, 0.7f).SetEase(Ease.InOutBack))
			.OnComplete(() => Destroy(this.gameObject));

			photoSequence.Play();
		}
	}
}
