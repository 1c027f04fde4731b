/// <summary>
/// Holds one episode talk entry for a user, with read and get flags and a receive window stored as
/// strings.
/// </summary>
public class TUserEpisodeTalk
{
    public string user_episode_talk_id;
    public string episode_talk_group_id;
    public string user_id;
    public string episode_talk_id;
    public string title;
    public string effect_amount;
    public string is_read;

    public string item_kind;
    public string file_name;
    public string episode_id;
    public string lovers_level;
    public string entry_date;

    public string receive_start;
    public string receive_end;
    public string is_birthday_to_me;
    public string has_get;
    public string is_show;
    public string event_master_id;

    /// <summary>
    /// The message lines of this talk, as TStoryTalk records.
    /// </summary>
    public TStoryTalk[] t_story_talk;
}
