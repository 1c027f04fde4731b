/// <summary>
/// Pairs a user array with an item array; both stay null until assigned.
/// </summary>
public class GachaDraw
{
	public TUser[] t_user;
	public TItem[] t_item;
}
