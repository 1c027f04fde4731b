/// <summary>
/// Member of an event talk group, with the name shown in the chat.
/// </summary>
public class TEventEpisodeTalkGroupMember
{
	public string chara_id;
	public string chara_name;
}
