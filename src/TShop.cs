/// <summary>
/// Holds one shop entry that combines shop_id, amount and coin price with the item's details, all
/// as strings. shop_description is a separate field from the item description.
/// </summary>
public class TShop
{
    public string shop_id;
    public string item_id;
    public string amount;
    public string coin;
    public string event_id;
    public string item_kind;
    public string chara_id;
    public string is_gacha;
    public string file_name;
    public string title;
    public string description;
    public string voice_text;

    public string effect_kind;
    public string effect_amount;
    public string episode_talk_id;
    public string shop_description;
}
