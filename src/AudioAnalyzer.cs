/*
 * Each frame, once initialized, reads the audio source's 512-bin spectrum and groups it into eight
 * bands. It then keeps a falling peak-hold buffer for each band and divides both values by the
 * highest level that band has reached. Update runs the steps in a fixed order because each step
 * reads the arrays the previous step wrote.
 */
using UnityEngine;

namespace Reptile
{
	public class AudioAnalyzer : MonoBehaviour
	{
		[SerializeField]
		private AudioSource _audioSource;

		[SerializeField]
		private float m_DecreaseStart = 0.005f;

		[SerializeField]
		private float m_DecreaseMultiplier = 1.2f;

		/// <summary>
		/// Set only by Initalize(AudioSource); until then Update does nothing and AudioBands and
		/// AudioBandsBuffer stay null.
		/// </summary>
		private bool _isInitalized;

		private float[] m_Samples = new float[512];

		private float[] m__FreqBand = new float[8];

		private float[] m_BandBuffer = new float[8];

		private float[] m_BufferDecrease = new float[8];

		private float[] m_FreqBandHighest = new float[8];

		public float[] AudioBands { get; private set; }

		public float[] AudioBandsBuffer { get; private set; }

		public void Initalize()
		{
			if (_audioSource != null)
			{
				Initalize(_audioSource);
			}
		}

		public void Initalize(AudioSource audioSource)
		{
			_audioSource = audioSource;
			AudioBands = new float[8];
			AudioBandsBuffer = new float[8];
			_isInitalized = true;
		}

		private void Update()
		{
			if (_isInitalized && _audioSource != null)
			{
				GetSpectrumAudioSource();
				MakeFrequencyBands();
				BandBuffer();
				CreateAudioBands();
			}
		}

		private void CreateAudioBands()
		{
			for (int i = 0; i < 8; i++)
			{
				// The highest level never decays, so each output ratio stays between 0 and 1.
				// While a band has only read zero, the zero check skips the division and leaves
				// the output at 0.
				if (m__FreqBand[i] > m_FreqBandHighest[i])
				{
					m_FreqBandHighest[i] = m__FreqBand[i];
				}
				if (m_FreqBandHighest[i] != 0f)
				{
					AudioBands[i] = m__FreqBand[i] / m_FreqBandHighest[i];
				}
				if (m_FreqBandHighest[i] != 0f)
				{
					AudioBandsBuffer[i] = m_BandBuffer[i] / m_FreqBandHighest[i];
				}
			}
		}

		private void GetSpectrumAudioSource()
		{
			_audioSource.GetSpectrumData(m_Samples, 0, FFTWindow.Blackman);
		}

		private void BandBuffer()
		{
			for (int i = 0; i < 8; i++)
			{
				// The buffer jumps straight up to a new peak and resets its step to
				// m_DecreaseStart. Below the peak it falls by a growing step: with the defaults,
				// 0.005, then 0.006, then 0.0072.
				if (m__FreqBand[i] > m_BandBuffer[i])
				{
					m_BandBuffer[i] = m__FreqBand[i];
					m_BufferDecrease[i] = m_DecreaseStart;
				}
				if (m__FreqBand[i] < m_BandBuffer[i])
				{
					m_BandBuffer[i] -= m_BufferDecrease[i];
					m_BufferDecrease[i] *= m_DecreaseMultiplier;
				}
			}
		}

		private void MakeFrequencyBands()
		{
			int sampleIndex = 0;
			for (int i = 0; i < 8; i++)
			{
				float bandLevel = 0f;
				// Band sizes are 2, 4, 8 … 256; adding 2 to the last band makes the total 512,
				// which covers every sample exactly once.
				int bandSize = (int)Mathf.Pow(2f, i) * 2;
				if (i == 7)
				{
					bandSize += 2;
				}
				for (int j = 0; j < bandSize; j++)
				{
					// Each bin is weighted by its 1-based index. The sum is divided by the running
					// sampleIndex, not by the band size: band 0 by 2, band 1 by 6.
					bandLevel += m_Samples[sampleIndex] * (float)(sampleIndex + 1);
					sampleIndex++;
				}
				bandLevel /= (float)sampleIndex;
				m__FreqBand[i] = bandLevel * 10f;
			}
		}
	}
}
