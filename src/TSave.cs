using UnityEngine;

/// <summary>
/// One save slot row. Numbers and dates all arrive as strings.
/// </summary>
public class TSave {
	public string save_id; //セーブID
	public string user_id; //ユーザID
    public string slot_number; //スロット番号
    public string episode_id; //エピソードID
    public string story_id; //話
    public string saving_date; //セーブ日時
	public string episode_name; //エピソード名
    public string episode_title; //エピソードサブタイトル
    public string chapter_list; //話数
    public string short_saving_date; //日付
}
