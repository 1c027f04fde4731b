/// <summary>
/// Holds a user's advertising_id and idfa identifiers as strings.
/// </summary>
public class TUserAd
{
	public string user_ad_id;
    public string user_id;
	public string advertising_id;
	public string idfa;
}
