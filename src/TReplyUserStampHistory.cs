/// <summary>
/// Holds item_ids as one comma-separated string, which UserTalkStatus.ReplyUserStampHistory.itemIds
/// splits.
/// </summary>
public class TReplyUserStampHistory
{
    public string reply_user_stamp_history_id;
    public string user_id;
    public string chara_id;
    public string item_ids;
}
