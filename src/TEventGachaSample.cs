/// <summary>
/// Sample item of the event gacha; version is the cache version of its voice bundle.
/// </summary>
public class TEventGachaSample
{
	public string event_gacha_sample_id;
	public string version;
	public string file_name;
	public string episode_talk_id;
}
