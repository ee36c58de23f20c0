/*
 * Draws a bar-and-line spectrum display. Awake subscribes to Core.OnUpdate and creates eight bars
 * spread across the bar container, plus seven connectors, one for each pair of neighbouring bars.
 * Each update sets every bar's height from its analyzer band, then places, stretches and rotates
 * each connector to join the tops of its two bars. OnDestroy removes the update handler.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Rewired;

namespace Reptile.Phone
{
    public class MusicPlayerVisualizer : MonoBehaviour
    {
        #region Fields

        [Header("Components")]
        [SerializeField]
        private AudioAnalyzer m_AudioAnalyzer;
        [SerializeField]
        private GameObject m_BarPrefab;
        [SerializeField]
        private GameObject m_ConnectorPrefab;
        [SerializeField]
        private RectTransform m_BarContainter;
        [SerializeField]
        private RectTransform m_ConnectorContainter;

        private const int BarAmount = 8;
        private const int ConnectorAmount = BarAmount - 1;
        private const float MaxBarHeight = 700;

        private RectTransform[] m_Bars;
        private RectTransform[] m_Connectors;
        #endregion

        #region MonoBehaviour Implementation

        private void Awake()
        {
            Core.OnUpdate += UpdateVisuals;
            Initialze();
        }

        private void OnDestroy()
        {
            Core.OnUpdate -= UpdateVisuals;
        }

        private void Initialze()
        {
            m_Bars = new RectTransform[BarAmount];
            for (int i = 0; i < BarAmount; i++)
            {
                m_Bars[i] = Instantiate(m_BarPrefab, m_BarContainter).transform as RectTransform;
                // Centres bar i in the i-th of eight equal slots. With a 400-wide container each
                // slot is 50, so bar 0 sits at 50 * (0 - 4 + 0.5) = -175 and bar 7 at 175.
                m_Bars[i].anchoredPosition = new Vector2(m_BarContainter.sizeDelta.x / BarAmount * ((i - (BarAmount / 2)) + 0.5f), 0);
            }

            m_Connectors = new RectTransform[ConnectorAmount];
            for (int i = 0; i < ConnectorAmount; i++)
            {
                m_Connectors[i] = Instantiate(m_ConnectorPrefab, m_ConnectorContainter).transform as RectTransform;
            }
        }

        private void UpdateVisuals()
        {
            for (int i = 0; i < BarAmount; i++)
            {
                // Band values are scaled by 700, so 0.5 gives a bar 350 high.
                m_Bars[i].sizeDelta = new Vector2(m_Bars[i].sizeDelta.x, m_AudioAnalyzer.AudioBandsBuffer[i] * MaxBarHeight);
            }

            for (int i = 0; i < ConnectorAmount; i++)
            {
                Vector2 pos01 = m_Bars[i].anchoredPosition + new Vector2(0, m_Bars[i].sizeDelta.y);
                Vector2 pos02 = m_Bars[i+1].anchoredPosition + new Vector2(0, m_Bars[i + 1].sizeDelta.y);
                // The connector's centre is the midpoint of the two bar tops, its width is their
                // distance, and its z rotation is their angle in degrees. Tops at (0,100) and
                // (50,150) give a width of about 70.7 and 45 degrees.
                m_Connectors[i].anchoredPosition = Vector2.Lerp(pos01, pos02, 0.5f);
                m_Connectors[i].sizeDelta = new Vector2(Vector2.Distance(pos01, pos02), m_Connectors[i].sizeDelta.y);
                float deltaX = pos02.x - pos01.x;
                float angle = Mathf.Atan2(pos02.y - pos01.y, deltaX) * 180 / Mathf.PI;
                m_Connectors[i].localEulerAngles = new Vector3(m_Connectors[i].localEulerAngles.x, m_Connectors[i].localEulerAngles.y, angle);
            }
        }

        #endregion
    }
}
