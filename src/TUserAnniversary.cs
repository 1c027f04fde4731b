/// <summary>
/// Links a user to an anniversary and its item, with lastlogin, as strings.
/// </summary>
public class TUserAnniversary
{
	public string user_anniversary_id;
	public string anniversary_id;
	public string anniversary_item_id;
    public string user_id;
	public string lastlogin;
}
