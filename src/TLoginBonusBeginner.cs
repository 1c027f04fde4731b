/// <summary>
/// Holds one beginner login bonus row, with day counts and get flags stored as strings.
/// </summary>
public class TLoginBonusBeginner
{
	public string login_bonus_beginner_id;
	public string item_kind;
	public string amount;
	public string elasped_days;
	public string max_elasped_days;
	public string has_get;
	public string can_get;
}
