/// <summary>
/// Reply element of the event map request: the map cells and the limited-time stories.
/// </summary>
public class EventMapLimitStory
{
	public TEventMap[] t_event_map;
	public TEventLimitStory[] t_event_limit_story;
}
