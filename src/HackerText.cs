/*
 * Reveals a TextMeshPro label's text with a hacker-style effect: characters appear over
 * typeDuration as random picks from a character table, and each position then settles to its real
 * character after a delay. Awake seeds the stored text from the label. SetText only stores the
 * string, so the label changes only while the animation runs, or in OnDisable, which writes the
 * full text if an animation was ever started. PlayGenerateAnimation stops any running coroutine
 * before starting a new one.
 */
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;

namespace Reptile
{
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class HackerText : MonoBehaviour
	{
		public string Text { get { return m_Text; } set { SetText(value); } }

		public TextMeshProUGUI TextMesh { get; private set; }
		
		[Tooltip("Caret added at the end, leave empty to remove it")]
		[SerializeField]
		private char m_CaretCharacter = '_';

		private Coroutine generateAnimationCoroutine;
		private string m_Text;

		private bool m_Idle;

		/// <summary>
		/// Default pool of characters used for the random scramble.
		/// </summary>
		private const string DEFAULT_CHAR_TABLE = "abcdefghijklmnopqurstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!@#$%^&*()-=_+[]{}|;:,./<>?;'";
		
		private void Awake()
		{
			TextMesh = GetComponent<TextMeshProUGUI>();
			SetText(TextMesh.text);
		}
		
		public void SetText(string newText)
		{
			m_Text = newText;
		}

		public void PlayGenerateAnimation(float typeDuration, float decodeDuration, string charTable = DEFAULT_CHAR_TABLE)
		{
			StopAllCoroutines();
			generateAnimationCoroutine = StartCoroutine(GenerateAnimation(m_Text, typeDuration, decodeDuration, charTable));
		}

		private void OnDisable()
		{
			if (generateAnimationCoroutine != null)
			{
				StopCoroutine(generateAnimationCoroutine);
				TextMesh.text = m_Text;
			}
		}

		private IEnumerator GenerateAnimation(string target, float typeDuration, float decodeDuration, string charTable)
		{
			m_Idle = false;
			
			string output = string.Empty;
			float startTypeTime = Time.time;

			// The loop exits only once every position has decoded to the target. A caret character
			// is appended to each frame's display text.
			while (output != target)
			{
				float time = Time.time;
				// For example, halfway through typeDuration with a 10-character target this is 5,
				// so the output grows to 5 random characters.
				float amountOfCharactersToShow = Mathf.Clamp01((time - startTypeTime) / typeDuration) * target.Length;
				while (output.Length < Mathf.Floor(amountOfCharactersToShow))
				{
					output += charTable[Random.Range(0, charTable.Length)];
				}

				StringBuilder tempOutput = new StringBuilder(output);
				// decode only if time already is the start of the decode duration
				float decodeTime = ((time - startTypeTime) - decodeDuration) / typeDuration;
				for (int j = 0; j < output.Length; j++)
				{
					// Position j decodes once decodeTime reaches j/(Length-1). For a 5-character
					// target, index 0 settles after decodeDuration has elapsed and index 4 after
					// decodeDuration + typeDuration. Max(…, 1) keeps the divisor at least 1 for a
					// 1-character target.
					float decodeCompare = (float)(j) / Mathf.Max(target.Length - 1.0f, 1.0f);

					if (decodeTime >= decodeCompare)
					{
						tempOutput[j] = target[j];
					}
					else if (decodeTime < decodeCompare)
					{
						tempOutput[j] = charTable[Random.Range(0, charTable.Length)];
					}
				}
				output = tempOutput.ToString();

				TextMesh.text = output + m_CaretCharacter;
				// Yielding once per frame means the label is rebuilt at most once each frame.
				yield return new WaitForEndOfFrame();
			}
			m_Idle = true;
		}
	}
}
