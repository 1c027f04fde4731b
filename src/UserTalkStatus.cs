/// <summary>
/// Bundles a user's reply histories, reply images, event reply images, free talk hints and two text
/// fields.
/// </summary>
public class UserTalkStatus
{
    public ReplyUserHistory[] t_reply_user_history;
    public class ReplyUserHistory : TReplyUserHistory{
        public ReplyUserStampHistory[] t_reply_user_stamp_history;
    }
    public class ReplyUserStampHistory : TReplyUserStampHistory{
        public string[] itemIds{
            get
            {
                // Splits again on every access, so "3,7" gives {"3","7"}. A null item_ids throws
                // NullReferenceException.
                return item_ids.Split(',');
            }
        }
    }

    public TReplyImage[] t_reply_image;
    public TEventReplyImage[] t_event_reply_image;
    public string max_add_count_text;
    public string banner_file_name;
    public TFreeTalkHint[] t_freetalk_hint;
}
