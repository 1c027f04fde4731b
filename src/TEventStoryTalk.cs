/// <summary>
/// One timed chat line of an event talk; chara_id "0" is the player's own line.
/// </summary>
public class TEventStoryTalk
{
	public string chara_id;
	public string time;
	public string message;
}
