/*
 * Draws a camera iris from the child rectangles of this object: each child is a blade placed
 * evenly around a circle and rotated by AptertureAngle plus its own share of 360 degrees.
 * AppCamera tweens the angle between OPEN_ANGLE and CLOSED_ANGLE, and Update applies it every
 * frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Reptile.Phone
{

	public class CameraAperture : MonoBehaviour
	{
		public const float CLOSED_ANGLE = 1.8f;
		public const float OPEN_ANGLE = 45f;

		public float AptertureAngle { get; set; }

		private List<RectTransform> m_Slices;
		private void Awake()
		{
			AptertureAngle = OPEN_ANGLE;
			m_Slices = GetComponentsInChildren<RectTransform>().ToList();
			// GetComponentsInChildren includes this object's own RectTransform, so it is taken out
			// to leave only the blades.
			m_Slices.Remove(transform as RectTransform);

			for (int i = 0; i < m_Slices.Count; i++)
			{
				// With six blades the first one sits at 240 degrees, and each blade is placed half
				// its diagonal from the centre.
				float angle = ((360f / m_Slices.Count * (i + 1)) + 180f) * Mathf.Deg2Rad;
				float distance = Mathf.Sqrt(Mathf.Pow(m_Slices[i].sizeDelta.x, 2) + Mathf.Pow(m_Slices[i].sizeDelta.y, 2));
				Vector2 position = new Vector2(Mathf.Cos(angle) * distance / 2f, Mathf.Sin(angle) * distance / 2f);
				m_Slices[i].anchoredPosition = position;
			}
		}

		private void Update()
		{
			for (int i = 0; i < m_Slices.Count; i++)
			{
				float angle = AptertureAngle + (360f / m_Slices.Count * i);
				m_Slices[i].transform.localEulerAngles = new Vector3(m_Slices[i].transform.localEulerAngles.x, m_Slices[i].transform.localEulerAngles.y, angle);
			}
		}
	}
}
