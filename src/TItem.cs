/// <summary>
/// Holds one item record in public string fields only. Ids, flags like is_gacha and is_set, and
/// effect_amount stay text until a caller parses them.
/// </summary>
public class TItem
{
    public string item_id;
    public string item_kind;
    public string chara_id;
    public string is_gacha;
    public string file_name;
    public string title;
    public string description;
    public string voice_text;
    public string effect_kind;
    public string effect_amount;
    public string is_set;
    public string has_get;
    public string episode_talk_id;
    public string event_item_id;
    public string event_master_id;
    public string is_show;
    public string event_id;
}
