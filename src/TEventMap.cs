/// <summary>
/// One cell of the event map. The dot_* and line_* fields are "1" where that decoration shows;
/// place and stage_id are numeric strings, is_talk tells what the cell opens.
/// </summary>
public class TEventMap
{
	public string stage_id;
	public string place;
	public string is_talk;
	public string dot_top;
	public string dot_bottom;
	public string dot_left;
	public string dot_right;
	public string dot_center;
	public string line_top;
	public string line_bottom;
	public string line_left;
	public string line_right;
	public TEventEpisode[] event_episodes;
}
