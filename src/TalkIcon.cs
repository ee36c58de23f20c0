using UnityEngine;

namespace Reptile
{
	//Animated Talk Icon
	public class TalkIcon : MonoBehaviour
	{
		[SerializeField]
		private float m_LoopDuration = 1;
		
		[SerializeField, Range(0f, 1f)]
		private float m_RelativeBlobDuration = 1;
		
		[SerializeField]
		private RectTransform[] m_Blobs;

		[Space]
		[SerializeField]
		private float m_ScaleSmall = 0.5f;

		[SerializeField]
		private float m_ScaleLarge = 1f;

		// Update is called once per frame
		private void Update()
		{
			// Each blob owns an equal slice of the loop and starts i slices late. With 3 blobs and
			// a 1 s loop, blob 1 lags by 0.333 s.
			for (int i = 0; i < m_Blobs.Length; i++)
			{
				float individualDurationSection = m_LoopDuration / m_Blobs.Length;
				float individualDurationActivity = individualDurationSection * m_RelativeBlobDuration; //the percentage of time a dot is not small

				float curTime = (Time.time - individualDurationSection * i) % m_LoopDuration;

				float dotActivity;
				// The blob grows during its own slice and shrinks during the next, each over
				// m_RelativeBlobDuration of a slice. It stays small for the rest of the loop.
				if (curTime < individualDurationSection)
				{
					// First half of circle (rising value)
					dotActivity = Mathf.Clamp01(curTime / individualDurationActivity);
				}
				else
				{
					// Second half of circle (falling value)
					dotActivity = 1 - Mathf.Clamp01((curTime - individualDurationSection) / individualDurationActivity);
				}

				// 0 maps to m_ScaleSmall and 1 to m_ScaleLarge.
				float scale = dotActivity * (m_ScaleLarge - m_ScaleSmall) + m_ScaleSmall;
				m_Blobs[i].localScale = new Vector3(scale, scale, 1);
			}
		}
	}
}
