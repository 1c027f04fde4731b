using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Input checks for the profile and takeover forms. An empty or null input never passes.
/// </summary>
public static class Validate
{
	/// <summary>
	/// Half-width letters and digits only, e.g. "abc123" passes and "abc-123" or "ａｂｃ" do not.
	/// </summary>
	public static bool IsAlphabetNumeric(string s)
	{
		return !string.IsNullOrEmpty(s) && Regex.IsMatch(s, "^[a-zA-Z0-9]+$");
	}

	/// <summary>
	/// Half-width digits only, e.g. "12" passes and "1.5", "-1" or "１２" do not.
	/// </summary>
	public static bool IsNumeric(string s)
	{
		return !string.IsNullOrEmpty(s) && Regex.IsMatch(s, "^[0-9]+$");
	}

	/// <summary>
	/// A real calendar date written "yyyy/M/d", e.g. "2016/2/29" passes and "2016/2/30" does not.
	/// </summary>
	public static bool IsDate(string s)
	{
		DateTime date;
		return !string.IsNullOrEmpty(s)
			&& DateTime.TryParseExact(s, new string[] { "yyyy/M/d", "yyyy/MM/dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
	}
}
