/// <summary>
/// Holds a user's birthday record, with a has_message flag and chara_id, as strings.
/// </summary>
public class TUserBirthday
{
	public string user_birthday_id;
    public string user_id;
	public string has_message;
	public string chara_id;
}
