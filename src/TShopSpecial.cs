/// <summary>
/// Holds one special-sale entry with coin price, publish window, item details, a has_get flag and
/// now_date. Every field is a string, so dates must be parsed before they are compared.
/// </summary>
public class TShopSpecial{
	
	public string shop_special_id;
	public string item_id;
	public string item_kind;
	public string amount;
	public string coin;
	public string publish_date;
	public string publish_end;
	public string event_id;
	public string chara_id;
	public string is_gacha;
	public string file_name;
	public string title;
	public string description;
	public string voice_text;
	public string effect_kind;
	public string effect_amount;
	public string episode_talk_id;
    public string has_get;
    public string now_date;
}
