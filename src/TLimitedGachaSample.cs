/// <summary>
/// Holds one sample entry of a limited gacha with its item details. Every field is a public string,
/// with no parsing or defaults.
/// </summary>
public class TLimitedGachaSample
{
	public string limited_gacha_sample_id;
	public string item_id;
	public string version;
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
}
