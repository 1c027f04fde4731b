using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Typewriter effect on the Text of its own object. TextExist is true from the start of a typing
/// on; setting it to false stops a typing under way, and a newer typing replaces an older one.
/// </summary>
public class TypingText : MonoBehaviour
{
	public float TypingSpeed = 0.05f;

	public bool TextExist;

	// Each typing takes the next number; an older typing sees it has been replaced and stops.
	private int typingNumber;

	/// <summary>
	/// Types text out at once with no delay before the first letter: for "abc" the Text shows "",
	/// "a", "ab", "abc", one step every TypingSpeed seconds. Pass the result to StartCoroutine.
	/// </summary>
	public IEnumerator TextTypingStartNonDelay(string text)
	{
		typingNumber++;
		int number = typingNumber;
		TextExist = true;
		Text label = GetComponent<Text>();
		for (int i = 0; i <= text.Length; i++)
		{
			if (number != typingNumber || !TextExist)
			{
				yield break;
			}
			label.text = text.Substring(0, i);
			yield return new WaitForSeconds(TypingSpeed);
		}
	}
}
