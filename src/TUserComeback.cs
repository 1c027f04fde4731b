/// <summary>
/// Links a user to a comeback entry and its item, with lastlogin, as strings.
/// </summary>
public class TUserComeback
{
	public string user_comeback_id;
	public string comeback_id;
	public string comeback_item_id;
    public string user_id;
	public string lastlogin;
}
