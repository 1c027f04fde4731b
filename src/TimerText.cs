using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts down on the Text of its own object, e.g. the time left of a timed sale. TimeCounter holds
/// the seconds left and stops at 0, which is how callers tell that the sale has ended.
/// </summary>
public class TimerText : MonoBehaviour
{
	public float TimeCounter;

	private string suffixText = string.Empty;
	private bool isSpecial;
	private bool isCounting;

	void Update()
	{
		if (!isCounting)
		{
			return;
		}
		TimeCounter = Mathf.Max(TimeCounter - Time.deltaTime, 0f);
		ShowTime();
		// The last redraw shows zero; the timer then rests until it is started again.
		if (TimeCounter <= 0f)
		{
			isCounting = false;
		}
	}

	public void StartTimer(int seconds)
	{
		StartTimer(seconds, string.Empty);
	}

	/// <summary>
	/// Hours, minutes and seconds, followed by suffixText (e.g. a purchase-limit line):
	/// 93784 seconds show "残り26:03:04".
	/// </summary>
	public void StartTimer(int seconds, string suffixText)
	{
		this.suffixText = suffixText == null ? string.Empty : suffixText;
		isSpecial = false;
		Begin(seconds);
	}

	/// <summary>
	/// The special-sale style: whole days while a day or more is left ("あと1日"), then hours,
	/// minutes and seconds ("あと02:03:04").
	/// </summary>
	public void StartTimerSp(int totalSec)
	{
		suffixText = string.Empty;
		isSpecial = true;
		Begin(totalSec);
	}

	private void Begin(int seconds)
	{
		TimeCounter = Mathf.Max(seconds, 0);
		isCounting = TimeCounter > 0f;
		ShowTime();
	}

	private void ShowTime()
	{
		// Partial seconds round up, so the display reaches 0 only when the time is really over.
		int left = (int)System.Math.Ceiling(TimeCounter);
		int hours = left / 3600;
		string clock = string.Format("{0:00}:{1:00}:{2:00}", hours, left % 3600 / 60, left % 60);
		string text;
		if (!isSpecial)
		{
			text = "残り" + clock;
		}
		else if (left >= 86400)
		{
			text = "あと" + (left / 86400) + "日";
		}
		else
		{
			text = "あと" + clock;
		}
		GetComponent<Text>().text = text + suffixText;
	}
}
