/// <summary>
/// Event talk header; its chat lines, when sent, are in t_event_story_talk.
/// </summary>
public class TEventEpisodeTalk
{
	public string event_episode_talk_id;
	public string event_master_id;
	public string event_episode_id;
	public string title;
	public string file_name;
	public string event_lovers_level;
	public string is_read;
	public string has_get;
	public string is_memorial_still;
	public TEventStoryTalk[] t_event_story_talk;
}
