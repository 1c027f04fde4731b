/// <summary>
/// Keyword group of an event; add_event_special_value and first_value are numeric strings,
/// is_daily is "1" for a daily keyword.
/// </summary>
public class TEventReplyWrap
{
	public string event_reply_wrap_id;
	public string keyword;
	public string hint;
	public string add_event_special_value;
	public string first_value;
	public string is_daily;
}
