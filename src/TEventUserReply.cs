/// <summary>
/// The user's reply counters of an event. The *_ids fields are comma-separated lists from JSON;
/// EventManager.SetOpenEventData splits them into the string[] fields, which JSON leaves empty.
/// </summary>
public class TEventUserReply
{
	public string item_ids;
	public string event_reply_wrap_ids;
	public string event_reply_wrap_ids_first;
	public string event_reply_wrap_ids_daily;
	public string add_count;
	public string max_add_count_text;

	public string[] itemIds;
	public string[] eventReplyWrapIds;
	public string[] eventReplyWrapIdsFirst;
	public string[] eventReplyWrapIdsDaily;
}
