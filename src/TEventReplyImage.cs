/// <summary>
/// Image choice for a reply during an event; the file lies under its event's folder.
/// </summary>
public class TEventReplyImage
{
	public string event_master_id;
	public string file_name;
}
