/// <summary>
/// Fifteen string fields for one episode; even the is_ flags and level stay as text.
/// </summary>
public class CharaEpisode
{
	public string episode_id,
	next_episode_id,
	episode_name,
	episode_title,
	chara_id,
	chapter,
	chapter_list,
	outline,
	select1_reward,
	select2_reward,
	still_id,
	ticket,
	lovers_level,
	is_special,
	is_read;
}
