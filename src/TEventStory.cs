/// <summary>
/// One event story line; next_event_story_id and select_*_next link lines into a graph.
/// </summary>
public class TEventStory
{
	public string event_story_id;
	public string next_event_story_id;
	public string method;
	public string name;
	public string message;
	public string background;
	public string chara;
	public string chara2;
	public string select_1;
	public string select_1_next;
	public string select_2;
	public string select_2_next;
	public string fade;
	public string zoom;
	public string shake;
	public string vibration;
	public string voice;
	public string bgm;
}
