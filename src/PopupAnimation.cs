using System.Collections;
using UnityEngine;

/// <summary>
/// The popups' shared fade-and-scale transition, for screens that have no popup manager of their
/// own.
/// </summary>
public static class PopupAnimation
{
	/// <summary>
	/// Runs a fade and scale animation over a CanvasGroup; pass the result to StartCoroutine. It
	/// activates the object first so that fade-ins become visible, applies the start values before
	/// the first frame, and pins the end values after the last one. Example: 1f to 1.4f grows the
	/// panel while it fades out, and 1.4f to 1f settles it into place while it fades in. The callback
	/// runs only if the coroutine reaches its end.
	/// </summary>
	public static IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, System.Action callback)
	{
		float timer = 0;

		c.gameObject.SetActive(true);
		c.alpha = fromAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);

		// Mathf.Lerp clamps t to 0..1, so a timer that passes time is harmless. With time 0 the
		// loop still runs once and jumps to the end values.
		while (timer <= time)
		{
			timer += Time.deltaTime;
			c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
			c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(fromScale, toScale, timer / time), Mathf.Lerp(fromScale, toScale, timer / time));
			yield return null;
		}

		c.alpha = toAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(toScale, toScale);

		if (callback != null)
		{
			callback();
		}
	}
}
