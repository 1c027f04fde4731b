/// <summary>
/// Reward of an event talk.
/// </summary>
public class TEventEpisodeTalkReward
{
	public string item_kind;
	public string amount;
}
