/// <summary>
/// Group element of EventSituationtalk, holding the talks of the group.
/// </summary>
public class TEventEpisodeTalkGroup
{
	public TEventEpisodeTalk[] t_event_episode_talk;
}
