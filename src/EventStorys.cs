/// <summary>
/// Event story reply: the lines, the event episode they belong to, and the art and sound to
/// download first (the same lists as Storys).
/// </summary>
public class EventStorys
{
	public Storys.BackGroundImages[] background;
	public Storys.CharaImages[] chara;
	public Storys.Voices[] voice;
	public Storys.BGMs[] bgm;
	public TEventStory[] event_story;
	public TEventEpisode event_episode;
}
