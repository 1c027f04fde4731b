/// <summary>
/// Holds one talk message line with its chara_id and time, all as strings.
/// </summary>
public class TStoryTalk
{
    public string story_talk_id;
    public string episode_talk_id;
    public string chara_id;
    public string time;
    public string message;
}
