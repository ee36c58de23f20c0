/*
 * Scrolls a striped UI image endlessly along one axis inside this RectTransform. Awake sizes the
 * image to this rect plus one repeat length along the motion axis. Update then sets its anchored
 * position from elapsed time modulo that length, so each cycle jumps back by exactly one repeat
 * length.
 */
using UnityEngine;

namespace Reptile
{
	public class AnimatedStripe : MonoBehaviour
	{
		[SerializeField] float m_MoveSpeed = 600;
		[Header("Note: sprite size is set automaticaly")]

		[SerializeField]
		private AnimatedStripeDirection m_MoveDirection;
		public UnityEngine.UI.Image m_Stripe;

		private void Awake()
		{
			Vector2 rect = (transform as RectTransform).sizeDelta;

			UpdateStripeSize(rect);
		}

		private void Update()
		{
			UpdatePos();
		}

		public void UpdateStripeSize(Vector2 endSize)
		{
			float stripeSpriteSize = 0;
			// Even enum values (right, left) move horizontally and use the height as the repeat
			// length; odd values (up, down) move vertically and use the width.
			if ((int)m_MoveDirection % 2 == 0)
				stripeSpriteSize = endSize.y;
			else
				stripeSpriteSize = endSize.x;

			if ((int)m_MoveDirection % 2 == 0)
			{
				m_Stripe.rectTransform.sizeDelta = new Vector2() { x = endSize.x + stripeSpriteSize, y = endSize.y };
				m_Stripe.pixelsPerUnitMultiplier = m_Stripe.sprite.rect.height / stripeSpriteSize;
			}
			else
			{
				m_Stripe.rectTransform.sizeDelta = new Vector2() { x = endSize.x, y = endSize.y + stripeSpriteSize };
				m_Stripe.pixelsPerUnitMultiplier = m_Stripe.sprite.rect.width / stripeSpriteSize;
			}
		}

		private void UpdatePos()
		{
			// Right and up, the values below 2, move in the positive direction.
			int dir = (int)m_MoveDirection < 2 ? 1 : -1;

			float stripeSpriteSize = (int)m_MoveDirection % 2 == 0 ? m_Stripe.rectTransform.sizeDelta.y : m_Stripe.rectTransform.sizeDelta.x;
			// Example for right with speed 600 and height 100: at 1.25 s, 750 % 100 = 50, then 50
			// − 50 = 0. The position sweeps from −50 toward +50 and wraps.
			float pos = Time.time * m_MoveSpeed % stripeSpriteSize * dir - stripeSpriteSize / 2 * dir;
			Vector2 posVec = new Vector2();

			if ((int)m_MoveDirection % 2 == 0)
				posVec.x = pos;
			else
				posVec.y = pos;

			m_Stripe.rectTransform.anchoredPosition = posVec;
		}

		public void Color(Color color)
		{
			m_Stripe.color = color;
		}

		public AnimatedStripeDirection MoveDirection
		{
			get { return m_MoveDirection; }
			set { m_MoveDirection = value; }
		}

		public float MoveSpeed
		{
			get { return m_MoveSpeed; }
			set { m_MoveSpeed = value; }
		}

		public UnityEngine.UI.Image Spripe
		{
			get { return m_Stripe; }
		}

		public enum AnimatedStripeDirection
		{
			right = 0,
			left = 2,
			up = 1,
			down = 3
		}
	}	
}
