/// <summary>
/// One login bonus step; all values are strings from the server.
/// </summary>
public class TLoginBonus
{
    public string login_bonus_id;           // ログインボーナスID
    public string item_kind;               // アイテム種別
    public string amount;        // 概数
    public string need_days;              // 日
    public string can_get;              // 獲得可能フラグ
    public string has_get;           // 獲得フラグ
}
