/// <summary>
/// Groups compile-time constants: scene names, save-data and settings key strings, JSON field names
/// for the product and item lists, item-kind, mission and tutorial codes, character ids and image
/// names, asset-bundle version numbers, BGM names and event progress values. Every member is const,
/// so C# copies each value into the code that uses it at compile time, and a changed value only
/// reaches code compiled against it. Many codes are numbers held as strings, so they match only the
/// exact same text: "10" equals "10" but not "010".
/// </summary>
public class Prefix
{
	// Scene接頭詞
	public const string SceneSplash = "Splash";
	/// <summary>
	/// Each scene value is its constant name without the Scene prefix, e.g. SceneLoginBonus is
	/// "LoginBonus", so the two can be kept in step by eye.
	/// </summary>
	public const string SceneTop = "Top";
	public const string SceneTalk = "Talk";
	public const string SceneMypage = "Mypage";
	public const string SceneChara = "Chara";
	public const string SceneStory = "Story";
	public const string SceneGacha = "Gacha";
	public const string SceneLoginBonus = "LoginBonus";
	public const string SceneDownload = "Download";
	public const string SceneMovie = "Movie";
	public const string SceneEventStory = "EventStory";
	public const string SceneEventMap = "EventMap";
	
	// セーブデータのキー
	public const string KEY_UUID = "KEY_UUID";
	/// <summary>
	/// These save keys use their own constant name as the stored string, unlike the lower-case
	/// settings keys further down.
	/// </summary>
	public const string KEY_USER_ID = "KEY_USER_ID";
	public const string KEY_FIRST_PLAY = "KEY_FIRST_PLAY";
	
	// 製品一覧 Json データのキー
	public const string KEY_PRODUCT_ID = "product_id";
	public const string KEY_PRODUCT_TITLE = "title";
	public const string KEY_PRODUCT_DISCRIPTION = "discription";
	public const string KEY_PRODUCT_THUM_IMAGE = "thum_image";
	public const string KEY_PRODUCT_THUM_IMAGE_BIG = "thum_image_big";
	public const string KEY_PRODUCT_PRICE = "price";
	public const string KEY_PRODUCT_IDENTITY_PRODUCT = "identity_product";
	public const string KEY_PRODUCT_ITEM_KIND = "item_kind";
	public const string KEY_PRODUCT_BUNDLE_VERSION = "bundle_version";
	public const string KEY_PRODUCT_BUNDLE_ENTRY_DATE = "entry_date"; // 新着情報通知配信用

	// アイテム一覧 Json データのキー
	public const string KEY_ITEM_ID = "product_item_id";
	/// <summary>
	/// Item keys reuse some product key strings ("title", "bundle_version") and differ in the id
	/// and kind fields ("product_item_id", "kind"), so the two key sets are not interchangeable.
	/// </summary>
	public const string KEY_ITEM_TITLE = "title";
	public const string KEY_ITEM_FILE_NAME = "file_name";
	public const string KEY_ITEM_KIND = "kind";
	public const string KEY_ITEM_BUNDLE_VERSION = "bundle_version";

	// AssetBundleDownloader で使用するキー
	public const string KEY_PURCHASED_LIST = "KEY_PURCHASED_LIST";

	// アニメーションファイル名
	public const string ANIM_SHOW = "Show";
	public const string ANIM_HIDE = "Hide";

	// 文字速度
	public const float MESSAGE_SPEED_FAST = 0.05f;
	/// <summary>
	/// SLOW is twice FAST (0.1 against 0.05), so the smaller value belongs to the faster setting.
	/// </summary>
	public const float MESSAGE_SPEED_SLOW = 0.1f;

	// AudioMixer
	public const string VOLUME_BGM = "bgm";
	/// <summary>
	/// These names are matched by exact, case-sensitive text, so a mixer parameter or stored key
	/// must use the same lower-case string.
	/// </summary>
	public const string VOLUME_VOICE = "voice";
	public const string VOLUME_EFFECT = "effect";
	public const string MESSAGE_SPEED = "speed";
	public const string VIBRATION = "vibration";
	public const string STORY_UI_OPACITY = "opacity";
	public const string STORY_UI_RECT = "rect";

	/// <summary>
	/// STORY_CNT and SELECTED have event counterparts further down, EVENT_STORY_CNT and
	/// EVENT_SELECTED, whose "event_" prefix keeps the two sets of values under distinct keys.
	/// </summary>
	public const string STORY_CNT = "story_cnt";
	public const string SELECTED = "selected";	//played storyで使用するキー

	public const string SAVE_EPISODE_ID = "save_episode_id";
	public const string SAVE_IS_SPECIAL = "save_is_special";
	
	public const string HAS_NOT_FIRST_ACCESS = "has_not_first_access";

	public const string KISEKAE_VOICE_BADGE = "kisekae_voice_badge";
	public const string KISEKAE_AVATAR_BADGE = "kisekae_avatar_badge";
	public const string IS_VIEW_GACHA_FINISHED = "is_view_gacha_finished";

	//イベントガチャ URL004初回起動判定用
	public const string IS_VIEW_EVENT_GACHA_FINISHED = "is_view_event_gacha_finished";

	//期間限定ガチャ
	public const string IS_VIEW_LIMITED_GACHA_FINISHED = "is_view_limited_gacha_finished";
	public const string STAMP_BADGE = "stamp_badge";
	
	public const string SHISHIO_ID = "1";
	public const string CHITOSE_ID = "2";
	public const string KYOSUKE_ID = "3";
	public const string SHIRO_ID = "4";
	public const string YUTO_ID = "5";
	public const string EXTRA_ID = "6";	
	/// <summary>
	/// Character ids run "1" to "6", then jump to "99" for EXTRA_TRUE_ID, so they cannot be
	/// produced by counting up from "1".
	/// </summary>
	public const string EXTRA_TRUE_ID = "99";
	
	/// <summary>
	/// Each image name starts with the same digit as the matching *_ID constant, e.g. SHISHIO_IMG
	/// and SHISHIO_ID both begin with "1".
	/// </summary>
	public const string SHISHIO_IMG = "1n-7";
	public const string CHITOSE_IMG = "2n-9";
	public const string KYOSUKE_IMG = "3n-9";
	public const string SHIRO_IMG = "4n-7";
	public const string YUTO_IMG = "5n-7";
	
	public const string SHISHIO_KM_IMG = "1kn-1";
	public const string CHITOSE_KM_IMG = "2kn-6";
	public const string KYOSUKE_KM_IMG = "3kn-1";
	public const string SHIRO_KM_IMG = "4kn-8";
	public const string YUTO_KM_IMG = "5kn-4";
	
    /// <summary>
    /// Item kinds run "1" to "11" as strings; if sorted as text, "10" and "11" come before "2".
    /// </summary>
    public const string ITEM_KIND_COIN = "1";
    public const string ITEM_KIND_AVATAR = "2";
    public const string ITEM_KIND_VOICE = "3";
    public const string ITEM_KIND_STAMP = "4";
    public const string ITEM_KIND_TICKET = "5";
    public const string ITEM_KIND_CANDY = "6";
    
    
    // レベルアップトーク
    public const string ITEM_KIND_LEVEL_UP_TALK = "7";
    
    //イベントガチャ
    public const string ITEM_KIND_EVENT_CANDY = "8";
    public const string ITEM_KIND_EVENT_GEM = "9";
    
    // フリートークBG
    public const string ITEM_KIND_BG_FREETALK = "10";
    
    // ボイススタンプ
    public const string ITEM_KIND_VOICESTAMP = "11";
    
	/// <summary>
	/// Bundle versions are ints, unlike the string codes above; images use 4 while voice and BGM
	/// use 1, so each bundle type keeps its own number.
	/// </summary>
	public const int IMAGE_BUNDLE_VERSION = 4;
	public const int VOICE_BUNDLE_VERSION = 1;
	public const int BGM_BUNDLE_VERSION = 1;
	public const string AVATAR_KEMONO_STRING = "km";
	
	public const string AVATAR_SHISHIO_BIRTHDAY = "1a-2016bd";
	
	/// <summary>
	/// The value includes the leading dot, so a base name followed by EXTENSION_PNG gives
	/// "name.png" with nothing added between them.
	/// </summary>
	public const string EXTENSION_PNG = ".png";
	
	public const string BGM_MAIN = "main";
	public const string BGM_MAIN_ARRANGE = "main_arrange";
	public const string BGM_GACHA = "gacha";
	public const string BGM_GACHA_ANIME = "gacha_anime";
	public const string BGM_MSG = "msg";
	
	//イベントBGMがある場合は下記ファイル名を声優には使用しないようにする
	public const string BGM_EVENT_TALK = "event_talk";
	public const string BGM_EVENT_GACHA = "event_gacha";

	/// <summary>
	/// Tutorial codes are single digits, so string and numeric comparison give the same order, e.g.
	/// "2" sorts before "3" either way.
	/// </summary>
	public const string TUTO_FINISH_NOTHING = "0";
	public const string TUTO_FINISH_CHARA_SELECT = "1";
	public const string TUTO_FINISH_GROUP_TALK = "2";
	public const string TUTO_FINISH_MISSION = "3";
	public const string TUTO_FINISH_FREE_TALK = "4";
	public const string TUTO_FINISH_ALL = "4";
	
	public const string MISSION_CLEAR_LOGIN = "1";
	public const string MISSION_CLEAR_FREE_TALK = "2";
	public const string MISSION_CLEAR_TICKET = "3";
	public const string MISSION_CLEAR_KISEKAE = "4";
	public const string MISSION_CLEAR_PROLOGUE = "5";
	public const string MISSION_CLEAR_GACHA = "6";
	
	public const string MISSION_CLEAR_LOVELV = "7";
	public const string MISSION_CLEAR_PROFILE = "8";
	public const string MISSION_CLEAR_SP_STORY = "9";
	
	/// <summary>
	/// Both values are strings ("100" and "1"), so arithmetic needs parsing first: int.Parse("100")
	/// * int.Parse("1") gives 100.
	/// </summary>
	public const string TICKET_PRICE = "100";
	public const string TICKET_AMOUNT = "1";
	
	public const string CONSUME_TICKET_COUNT = "consume_ticket_count";
	
	public const string BEFORE_LEVELUP_LOVERS_POINT = "before_levelup_lovers_point";
	public const string BEFORE_LEVELUP_EVENT_LOVERS_POINT = "before_levelup_event_lovers_point";
	
	// チュートリアル制御
	public const string IS_FIRST_VIEW_GACHA = "is_first_view_gacha";
	public const string IS_FIRST_VIEW_CHARA_STORY = "is_first_view_chara_story";
	public const string IS_FIRST_VIEW_CHARA_ALBUM = "is_first_view_chara_album";
	public const string IS_FIRST_VIEW_CHARA_PROFILE = "is_first_view_chara_profile";
	public const string IS_FIRST_VIEW_STORY = "is_first_view_story";
	public const string IS_FIRST_VIEW_TALK_GROUP = "is_first_view_talk_group";
	public const string IS_FIRST_VIEW_TALK_FREETALK = "is_first_view_talk_freetalk";
	public const string IS_FIRST_VIEW_TALK_STORYTALK = "is_first_view_talk_storytalk";
	public const string IS_FIRST_VIEW_KISEKAE = "is_first_view_kisekae";
	public const string IS_FIRST_VIEW_SETTING_PROFILE = "is_first_view_setting_profile";
	public const string IS_FIRST_VIEW_STAMP_LIST = "is_first_view_stamp_list";
	public const string IS_FIRST_VIEW_TALK_COUNT_10 = "is_first_view_talk_count_10";
	
	// Flurry 画面ファネル
	public const string VIEW_NAME_GACHA = "Gacha";
	/// <summary>
	/// Funnel names are display-style with spaces and capitals, e.g. "Situation Talk";
	/// VIEW_NAME_GACHA and VIEW_NAME_STORY hold the same text as SceneGacha and SceneStory.
	/// </summary>
	public const string VIEW_NAME_STORY = "Story";
	public const string VIEW_NAME_SITUATION_TALK = "Situation Talk";
	public const string VIEW_NAME_FREE_TALK = "Free Talk";
	public const string VIEW_NAME_CLOSET = "Closet";
	
	// イベント
	public const string VIEW_NAME_EVENT_SITUATION_TALK = "Event Situation Talk";
	public const string VIEW_NAME_EVENT_STORY = "Event Story";

	// ローカル通知ID
	public const int ID_LOCAL_NOTICE_NO_USE_FREETICKET = 1;
	
	//イベント進行ステータス
	public const int EVENT_PROGRESS_NOTHING = 0;
	public const int EVENT_PROGRESS_PUSH = 1;
		
	//カテゴリ毎のイベント進行ステータス
	public const int EVENT_TALK_PROGRESS_SHOW_INFO = 2;
	/// <summary>
	/// Per-category steps continue from 2, after EVENT_PROGRESS_PUSH (1). Talk and map steps reuse
	/// 2 and 3 with different meanings, so a value must be read together with its event kind
	/// (IS_TALK_EVENT or IS_MAP_EVENT).
	/// </summary>
	public const int EVENT_TALK_PROGRESS_SHOW_FREETALK_INFO = 3;
	public const int EVENT_MAP_PROGRESS_PROLOGUE_STORY = 2;
	public const int EVENT_MAP_PROGRESS_SHOW_INFO = 3;
	public const int EVENT_MAP_PROGRESS_SHOW_FREETALK_INFO = 4;
	
	//ガチャボタンの表示位置定義
	public const int GACHA_POSITION = 0;
	public const int EVENT_GACHA_POSITION = 1;
		
	//イベント区分
 	public const string IS_TALK_EVENT = "1";
	public const string IS_MAP_EVENT = "2";
	
	//イベント話数種別
	public const string EVENT_EPISODE_KIND_NORMAL = "0";
	/// <summary>
	/// Episode kinds start at "0" for normal, while the event kinds above start at "1".
	/// </summary>
	public const string EVENT_EPISODE_KIND_VOICE = "1";
	public const string EVENT_EPISODE_KIND_STILL = "2";
	
	public const string EVENT_STORY_CNT = "event_story_cnt";
	public const string EVENT_SELECTED = "event_selected";	//played storyで使用するキー
	
	//イベントキーアセットバンドルキー
	public const string AB_EVENT_BG_MYPAGE = "event_bg_mypage";
	public const string AB_EVENT_BG_MAP = "event_bg_map";
	public const string AB_EVENT_BG_FALLING_OBJ = "event_falling_obj";	
	public const string AB_EVENT_BTN = "event_btn";
	
}
