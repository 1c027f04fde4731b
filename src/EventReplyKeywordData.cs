/// <summary>
/// Keywords of an event and the replies that belong to each keyword group. The JSON key
/// t_event_reply_keyword_innner is spelled with three n's.
/// </summary>
public class EventReplyKeywordData
{
	public TEventReplyWrap[] t_event_reply_wrap;
	public TEventReplyKeywordInner[] t_event_reply_keyword_innner;
}
