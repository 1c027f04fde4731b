/// <summary>
/// Data object for one event, mapped from JSON by LitJson in the episode API. Every scalar,
/// including flags like is_open and counts like progress, is a string; replies, keyword data and
/// falling-object settings are nested types.
/// </summary>
public class TEvent
{
    public string event_master_id;
    public string title;
    public string description;
    public string publish_date;
    public string publish_end;
    public string is_open;
    public string event_user_id;
    public string event_candy;
    public string event_lovers_point;
    public string event_lovers_level;
    public string past_necessary_point;
    public string next_necessary_point;
    public string progress;
    public string event_type_id;
    public string event_gem;
    public string group_icon;
    public string group_name;
    public string group_description;
    public TEventUserReply[] t_event_user_reply;
    public EventReplyKeywordData event_reply_keyword_data;
    public FallingObj falling_obj;
}
