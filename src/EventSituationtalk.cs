/// <summary>
/// Reply of the event situation talk list: the talk groups of an event.
/// </summary>
public class EventSituationtalk
{
	public TEventEpisodeTalkGroup[] t_event_episode_talk_group;
}
