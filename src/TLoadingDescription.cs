/// <summary>
/// Holds one loading description text with its id and visible flag, all as strings.
/// </summary>
public class TLoadingDescription
{
	public string loading_description_id;
	public string loading_description;
	public string visible;
}
