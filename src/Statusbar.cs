/*
 * A phone status bar: the signal and battery amounts are image fill values. While the bar is
 * enabled, a coroutine shows the real local time with the colon blinking each half second.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
	public class Statusbar : MonoBehaviour
	{
		private Coroutine updateClockCoroutine;

		[SerializeField]
		private Image m_CellularInner;

		[SerializeField]
		private Image m_BatteryInner;

		[SerializeField]
		private TextMeshProUGUI m_ClockLabel;

		public float CellularAmount
		{
			get
			{
				return m_CellularInner.fillAmount;
			}
			set
			{
				m_CellularInner.fillAmount = value;
			}
		}

		public float BatteryAmount
		{
			get
			{
				return m_BatteryInner.fillAmount;
			}
			set
			{
				m_BatteryInner.fillAmount = value;
			}
		}

		private void OnEnable()
		{
			// The null check prevents a second clock loop. OnDisable stops and nulls it, so
			// re-enabling starts one fresh loop.
			if (updateClockCoroutine == null)
			{
				updateClockCoroutine = StartCoroutine(UpdateClockRealtime());
			}
		}

		private void OnDisable()
		{
			if (updateClockCoroutine != null)
			{
				StopCoroutine(updateClockCoroutine);
				updateClockCoroutine = null;
			}
		}

		public void SetTime(int hr, int min)
		{
			// Not zero-padded, so 9 and 5 show as "9:5". While enabled, the clock coroutine
			// overwrites this within half a second.
			m_ClockLabel.text = $"{hr}:{min}";
		}

		private IEnumerator UpdateClockRealtime()
		{
			int hour = DateTime.Now.Hour;
			int minute = DateTime.Now.Minute;
			string alpha = "FF";
			while (true)
			{
				hour = DateTime.Now.Hour;
				minute = DateTime.Now.Minute;
				alpha = "FF";
				// The TextMeshPro alpha tags make only the colon transparent and reset to opaque
				// for the minutes. The colon keeps its space, so the digits do not shift when it
				// blinks.
				m_ClockLabel.text = $"{hour:00}<alpha=#{alpha}>:<alpha=#FF>{minute:00}";
				yield return new WaitForSeconds(0.5f);
				alpha = "00";
				m_ClockLabel.text = $"{hour:00}<alpha=#{alpha}>:<alpha=#FF>{minute:00}";
				yield return new WaitForSeconds(0.5f);
			}
		}
	}
}
