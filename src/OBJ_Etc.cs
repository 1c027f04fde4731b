/*
 * Declares plain data shapes that LitJson's JsonMapper fills from server replies, with each public
 * field named after a JSON key. Every scalar is a string, so numbers, dates and flags such as "1"
 * arrive as text, and callers compare or parse them themselves. Nested arrays and inner classes
 * mirror nested JSON, and several types extend a table row type with per-user fields.
 */
using UnityEngine;

/// <summary>
/// Derives from MonoBehaviour, unlike the other shapes here, so its instances are Unity components.
/// </summary>
public class TBanner : MonoBehaviour {
	public string banner_id;					//PRIMARY
	public string event_id;
	public string file_name;
	public string link_kind;
	public string method;
	public string url_ios;
	public string url_android;
	public string visible;
}

/// <summary>
/// Reply of the takeover password endpoint; on a takeover TUserPasswordAPI reads the first t_user
/// entry.
/// </summary>
public class Restore {
		public TUser[] t_user;
		public TUserPassword[] t_user_password;
}

public class TBeginnerMission {
		public string beginner_mission_id;
		public string title;
		public string description;
		public string item_kind;
		public string amount;
		public string is_clear;
		public string item_name;
		public string has_get_reward;
}

/// <summary>
/// can_add is a text flag; AddShereItem makes a request only when the stored share item's can_add
/// equals "1".
/// </summary>
public class SharaItem {
	public string item_kind;
	public string amount;
	public string description;
	public string can_add;
}

public class TAnniversary {
	public string anniversary_id;
	public string publish_date;
	public string publish_end;
}

public class TAnniversaryItem {
		public string anniversary_item_id;
		public string anniversary_id;
		public string item_id;
		public string chara_id;
		public string amount;
		public string need_days;
		public string publish_date;
		public string publish_end;
}

/// <summary>
/// Adds per-user has_get and can_get flags to an anniversary item row.
/// </summary>
public class AnniversaryData: TAnniversaryItem {
		public string has_get;
		public string can_get;
}

public class TComeback {
		public string comeback_id;
		public string publish_date;
		public string publish_end;
}

public class TComebackItem {
		public string comeback_item_id;
		public string comeback_id;
		public string item_kind;
		public string amount;
		public string need_days;
}

/// <summary>
/// Adds per-user claim flags and a gems value to a comeback item row.
/// </summary>
public class ComebackData: TComebackItem {
		public string has_get;
		public string can_get;
		public string gems;
}
#region EpisodeTalk
/// <summary>
/// UserStatusAPI copies arrays of these into GaoTalkPushWrap when a reply carries pushed story talk
/// groups; each group nests its member rows and the user's episode-talk rows.
/// </summary>
public class TEpisodeTalkGroup {
		public string episode_talk_group_id;
		public string group_icon;
		public string group_name;
		public string group_description;
		public TEpisodeTalkGroupMember[] t_episode_talk_group_member;
		public TUserEpisodeTalk[] t_user_episode_talk;
}
public class TEpisodeTalkGroupMember {
	public string episode_talk_group_member_id;
	public string episode_talk_group_id;
	public string chara_id;
}
#endregion

#region Gacha
public class TGacha {
		public string gacha_id;
		public string event_id;
		public string gacha_title;
		public string one_coin;
		public string one_description;
		public string five_coin;
		public string five_description;
		public string file_name;
		public string gacha_sale_id;
		public string publish_date;
		public string publish_end;
		public string is_draw;
		public string is_draw_five;
		public string is_draw_my_chara;
}

public class TGachaSample {
		public string gacha_sample_id;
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

/// <summary>
/// Result of a limited gacha draw: user rows plus item rows.
/// </summary>
public class LimitedGachaDraw {
		public TUser[] t_user;
		public TItem[] t_item;
}

public class LimitedGachaSetting {
		public TLimitedGacha[] t_limited_gacha;
		public TItem[] t_item;
		public TLimitedGachaSample[] t_limited_gacha_sample;
}

#endregion

public class TEpisode {
		public string episode_id;
		public string next_episode_id;
		public string episode_name;
		public string episode_title;
		public string chara_id;
		public string chapter;
		public string chapter_list;
		public string outline;
		public string select1_reward;
		public string select2_reward;
		public string ticket;
		public string lovers_level;
		public string is_special;
		public string still_id;
		public string sample_voice;
		public string sample_voice_text;
		public string is_read;
		public TEpisodeReward[] t_episode_reward;
	
		/// <summary>
		/// Nested so that each t_episode_reward JSON object maps to an item kind and amount pair.
		/// </summary>
		public class TEpisodeReward {
				public string item_kind;
				public string amount;
		}
}
/// <summary>
/// Per-character status: the lovers point and level with the past and next point thresholds, plus
/// the character's stills, items and episodes.
/// </summary>
public class Status {
		public string chara_id;
		public string lovers_point;
		public string lovers_level;
		public string past_necessary_point;
		public string next_necessary_point;
		public string chara_name;
		public TStill[] t_still;
		public CharaItem[] t_item;
		public TEpisode[] t_episode;
		public string naked_file;
}
/// <summary>
/// Item row extended with its avatar data.
/// </summary>
public class CharaItem: TItem{
		public TItemAvatar t_item_avatar;
}

public class TFreeTalkHint {
		public string freetalk_hint_id;
		public string hint_text;
		public string time_status;
}

/// <summary>
/// Each asset list is an array of single-field wrapper classes, so a JSON array of one-key objects
/// maps onto it directly.
/// </summary>
public class Storys {
		public BackGroundImages[] background;
		public CharaImages[] chara;
		public Voices[] voice;
		public BGMs[] bgm;
		public TStory[] story;
		public class BackGroundImages {
				public string background;
		}
		public class CharaImages {
				public string chara;
		}
		public class Voices {
				public string voice;
		}
		public class BGMs {
				public string bgm;
		}
}

public class THelpContent {
		public string help_content_id;
		public string help_title_id;
		public string content_title;
		public string content_body;
		public string visible;
}
public class THelpTitle {
		public string help_id;
		public string title_id;
		public string title_txt;
}

/// <summary>
/// Splash screen data: a countdown span and a top image file with its version.
/// </summary>
public class SplashData {
		public CountDown countdown;
		public TopSpecialImg top_special_img;
}
public class CountDown {
		public string span;
}
public class TopSpecialImg {
		public string file_name;
		public string version;
}
