using UnityEngine;

/// <summary>
/// One gacha prize. Every field is a string, flags included.
/// </summary>
public class TGachaItem{
    public string gacha_item_id    ; //ID
    public string item_name     ; //アイテム名
    public string type          ; //アイテムタイプ（image）
    public string file_name     ; //ファイル名
    public string character_id  ; //キャラID
    public string mini_episode_id ; //ミニエピソードID
    /// <summary>
    /// A flag kept as text, so comparisons must be made against strings.
    /// </summary>
    public string is_open       ; //表示フラグ
}
