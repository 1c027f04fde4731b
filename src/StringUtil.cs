using System.Globalization;
using System.Text;

/// <summary>
/// String checks and conversions shared by the screens: null and empty checks, the server's
/// date strings, prices, the name tokens of talk texts, and the escaping of chat text sent over the
/// socket.
/// </summary>
public static class StringUtil
{
	// Tokens the talk and story texts use for the player's given name, family name and favourite
	// food.
	private const string FIRST_NAME_TOKEN = "【やよい】";
	private const string LAST_NAME_TOKEN = "【緒方】";
	private const string FOOD_TOKEN = "【好きな食べ物】";

	// Server date strings, e.g. "2017-01-31 12:00:00", or the date alone.
	private static readonly string[] SERVER_DATE_FORMATS = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd" };

	#region Checks

	/// <summary>
	/// True when s holds at least one character. Also used as s.isNotNullOrNotEmpty().
	/// </summary>
	public static bool isNotNullOrNotEmpty (this string s)
	{
		return !string.IsNullOrEmpty (s);
	}

	/// <summary>
	/// s, or an empty string for null.
	/// </summary>
	public static string checkNullToEmpty (string s)
	{
		if (s == null) {
			return string.Empty;
		}
		return s;
	}

	/// <summary>
	/// True when s is filled in: not null and not only blanks (full-width spaces count as blanks).
	/// The profile and name checks call it on each field.
	/// </summary>
	public static bool checkEmpty (string s)
	{
		return s != null && s.Trim ().Length > 0;
	}

	/// <summary>
	/// True when s is not null. An empty string passes.
	/// </summary>
	public static bool checkNull (string s)
	{
		return s != null;
	}

	/// <summary>
	/// True when source contains find, compared character by character.
	/// </summary>
	public static bool hasStrings (string source, string find)
	{
		if (source == null || find == null) {
			return false;
		}
		return source.IndexOf (find, System.StringComparison.Ordinal) >= 0;
	}

	#endregion

	#region Talk text

	/// <summary>
	/// Puts the player's names (from Me) in place of the name tokens.
	/// </summary>
	public static string changeForMyName (string s)
	{
		string text = checkNullToEmpty (s);
		if (Me.instance == null) {
			return text;
		}
		return text.Replace (FIRST_NAME_TOKEN, Me.instance.getFirstName ()).Replace (LAST_NAME_TOKEN, Me.instance.getLastName ());
	}

	/// <summary>
	/// Turns a chat text into the text shown in the talk: the names and the favourite food take the
	/// place of their tokens (the socket re-requests a reply with the food token while no food is
	/// set), and "&lt;br&gt;", which the UI text does not render, becomes a line break.
	/// </summary>
	public static string replacedByTalkingText (string s)
	{
		string text = changeForMyName (s);
		if (Me.instance != null) {
			text = text.Replace (FOOD_TOKEN, Me.instance.getFood ());
		}
		return text.Replace ("<br>", "\n");
	}

	/// <summary>
	/// Escapes the chat text put into the socket message: backslash, double quote and the control
	/// characters become backslash sequences, so the text keeps its quotes and line breaks through
	/// the JSON round trip. The server echoes the escaped text back; unescape restores it.
	/// </summary>
	public static string escape (string s)
	{
		string text = checkNullToEmpty (s);
		StringBuilder sb = new StringBuilder (text.Length);
		for (int i = 0; i < text.Length; i++) {
			char c = text [i];
			switch (c) {
			case '\\':
				sb.Append ("\\\\");
				break;
			case '"':
				sb.Append ("\\\"");
				break;
			case '\n':
				sb.Append ("\\n");
				break;
			case '\r':
				sb.Append ("\\r");
				break;
			case '\t':
				sb.Append ("\\t");
				break;
			default:
				sb.Append (c);
				break;
			}
		}
		return sb.ToString ();
	}

	/// <summary>
	/// Reverses escape for display. A backslash not followed by one of the escaped characters is
	/// kept, so plain text (the replies, the tutorial lines) comes through unchanged.
	/// </summary>
	public static string unescape (string s)
	{
		string text = checkNullToEmpty (s);
		StringBuilder sb = new StringBuilder (text.Length);
		for (int i = 0; i < text.Length; i++) {
			char c = text [i];
			if (c == '\\' && i + 1 < text.Length) {
				char next = text [i + 1];
				switch (next) {
				case '\\':
					sb.Append ('\\');
					i++;
					continue;
				case '"':
					sb.Append ('"');
					i++;
					continue;
				case 'n':
					sb.Append ('\n');
					i++;
					continue;
				case 'r':
					sb.Append ('\r');
					i++;
					continue;
				case 't':
					sb.Append ('\t');
					i++;
					continue;
				}
			}
			sb.Append (c);
		}
		return sb.ToString ();
	}

	#endregion

	#region Formats

	/// <summary>
	/// Server date to the date shown in the lists, e.g. "2017-01-31 12:00:00" to "2017/01/31". A
	/// string in another format is shown as it is.
	/// </summary>
	public static string ConvertToDate (string s)
	{
		System.DateTime date;
		if (TryParseServerDate (s, out date)) {
			return date.ToString ("yyyy/MM/dd", CultureInfo.InvariantCulture);
		}
		return checkNullToEmpty (s);
	}

	/// <summary>
	/// Server date to date and time, e.g. "2017-01-31 12:00:00" to "2017/01/31 12:00". A string in
	/// another format is shown as it is.
	/// </summary>
	public static string ConvertToDateTime (string s)
	{
		System.DateTime date;
		if (TryParseServerDate (s, out date)) {
			return date.ToString ("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
		}
		return checkNullToEmpty (s);
	}

	/// <summary>
	/// Price with thousands separators, e.g. 12000 to "12,000". Callers put the "¥" or "×" in front.
	/// </summary>
	public static string ConvertToPrice (int price)
	{
		return price.ToString ("#,0", CultureInfo.InvariantCulture);
	}

	private static bool TryParseServerDate (string s, out System.DateTime date)
	{
		if (string.IsNullOrEmpty (s)) {
			date = System.DateTime.MinValue;
			return false;
		}
		return System.DateTime.TryParseExact (s.Trim (), SERVER_DATE_FORMATS, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
	}

	#endregion
}
