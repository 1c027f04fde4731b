/// <summary>
/// Limited-time story of an event; is_play is "0", "1" or "2" and the disp_* texts are shown as
/// they come.
/// </summary>
public class TEventLimitStory
{
	public string event_episode_id;
	public string is_play;
	public string days_to_start;
	public string disp_start;
	public string disp_end;
}
