/// <summary>
/// Holds one present record for a user as strings, including state and receive_date. TPrezents
/// pairs an int count with a TPrezent array.
/// </summary>
public class TPrezent
{
    public string present_id;
    public string user_id;
    public string item_id;
    public string item_kind;
    public string amount;
    public string title;
    public string description;
    public string entry_date;
    public string state;
    public string receive_date;
    public string file_name;
    public string prz_date;
    public string episode_talk_id;
}

public class TPrezents
{
    public int count;
    public TPrezent[] prezents;
}
