/// <summary>
/// Holds a user's password record, with passwd, user_passwd and entry date as strings.
/// </summary>
public class TUserPassword
{
    public string user_password_id;
    public string user_id;
    public string passwd;
    public string user_passwd;
    public string entry_date;
}
