/// <summary>
/// Data record for an event gacha, with one-draw and five-draw prices, descriptions and draw flags
/// all held as strings.
/// </summary>
public class TEventGacha {

    public string event_gacha_id;
    public string event_master_id;
    public string gacha_title;
    public string one_coin;
    public string one_description;
    public string five_coin;
    public string five_description;
    public string file_name;
    public string event_gacha_sale_id;
    public string publish_date;
    public string publish_end;
    public string is_draw;
    public string is_draw_five;
    public string is_draw_my_chara;
}
