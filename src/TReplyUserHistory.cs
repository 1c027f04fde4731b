/// <summary>
/// Holds a user's reply add count and last add time as strings.
/// </summary>
public class TReplyUserHistory
{
    public string reply_user_history_id;
    public string user_id;
    public string add_count;
    public string last_add_time;
}
