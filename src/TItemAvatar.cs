/// <summary>
/// Holds one avatar part record as five public string fields.
/// </summary>
public class TItemAvatar
{
	public string item_avatar_id;
	public string item_id;
	public string version;
	public string type_name;
	public string parts_file;
}
