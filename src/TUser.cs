/// <summary>
/// Holds a user account record in public strings. The free_ticket, buy_ticket, candy and coin
/// balances, birth_m and birth_d, and flags such as is_push all need parsing before numeric use.
/// </summary>
public class TUser
{
    public string user_id;
    public string uuid;
    public string device_token;
    public string device_name;
    public string app_version;
    public string is_ios;
    public string last_name;
    public string first_name;
    public string passwd;
    public string entry_date;
	public string lastaccess;
    public string is_push;
    public string is_tutofinish;
	public string free_ticket;
	public string buy_ticket;
	public string candy;
	public string coin;
	public string chara_id;
	public string birth_m;
	public string birth_d;
	public string color;
	public string food;
}
