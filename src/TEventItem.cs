/// <summary>
/// Data record of string fields for one event item: its kind, character, file, texts, effect and
/// ownership flags.
/// </summary>
public class TEventItem {
		public string item_id;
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
		public string is_set;
		public string has_get;
		public string episode_talk_id;
		public string event_master_id;
}
