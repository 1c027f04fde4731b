/// <summary>
/// Holds one item a user owns, with an is_set flag and update and entry dates beside the item
/// details. Every field is a string.
/// </summary>
public class UserItemData
{
    public string item_id;
    public string is_set;
    public string update_date;
    public string entry_date;
    public string event_id;
    public string item_kind;
    public string chara_id;
    public string is_gacha;
    public string file_name;
    public string description;
    public string voice_text;
    public string effect_kind;
    public string effect_amount;
}
