/// <summary>
/// Pairs a reply image id with its file name, both as strings.
/// </summary>
public class TReplyImage
{
    public string reply_image_id;
    public string file_name;
}
