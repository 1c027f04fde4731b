/// <summary>
/// Holds one album still entry for a user, with cnt and story range ids, all as strings.
/// </summary>
public class UserAlbumData
{
    public string still_id;
    public string entry_date;
    public string cnt;
    public string event_id;
    public string chara_id;
    public string file_name;
    public string episode_id;
    public string start_story_id;
    public string end_story_id;
}
