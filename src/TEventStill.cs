/// <summary>
/// Event album still, replayed from its start to its end event story.
/// </summary>
public class TEventStill
{
	public string event_master_id;
	public string chara_id;
	public string file_name;
	public string start_event_story_id;
	public string end_event_story_id;
	public string is_open;
}
