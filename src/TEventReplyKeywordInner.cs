/// <summary>
/// Links a reply to its keyword group.
/// </summary>
public class TEventReplyKeywordInner
{
	public string event_reply_id;
	public string event_reply_wrap_id;
}
