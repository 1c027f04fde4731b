/// <summary>
/// Holds one news entry, with its title, body, dates and read flag as strings.
/// </summary>
public class TNews
{
    public string news_id;
    public string title;
    public string body;
    public string entry_date;
    public string publish_date;
    public string is_read;
}
