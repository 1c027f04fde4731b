/// <summary>
/// Holds one still image record as strings, tied to an episode by start and end story ids.
/// </summary>
public class TStill
{
    public string still_id;
    public string event_id;
    public string chara_id;
    public string file_name;
    public string episode_id;
    public string start_story_id;
    public string end_story_id;
    public string is_open;
}
