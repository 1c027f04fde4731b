/// <summary>
/// Holds two count values as strings and has no behavior.
/// </summary>
public class Badges
{
  public string count_present;
  public string count_talk;
}
