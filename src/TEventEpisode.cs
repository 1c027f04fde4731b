/// <summary>
/// Event episode row of an event map or event story; every scalar is a string, flags are
/// compared as text like "1" and numbers are int.Parse'd by the callers.
/// </summary>
public class TEventEpisode
{
	public string event_episode_id;
	public string event_master_id;
	public string episode_name;
	public string episode_title;
	public string chara_id;
	public string chapter;
	public string chapter_list;
	public string outline;
	public string select1_reward;
	public string select2_reward;
	public string still_id;
	public string is_read;
	public string is_play;
	public string stage_id;
	public string gem;
	public string kind;
	public string event_episode_talk_id;
	public string item_id;
	public string gem_talk;
	public string thumb_file_name;
	public TEventEpisodeTalk t_event_episode_talk;
	public TUserEpisodeTalk t_episode_talk;
	public TEventEpisodeReward[] t_event_episode_reward;
	public TEventEpisodeTalkReward[] t_event_episode_talk_reward;

	/// <summary>
	/// Reward of an episode; has_get is "1" once the user holds it.
	/// </summary>
	public class TEventEpisodeReward
	{
		public string item_kind;
		public string amount;
		public string has_get;
	}
}
