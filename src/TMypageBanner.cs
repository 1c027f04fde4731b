/*
 * Holds banner row fields. BannerController reads file_name, link_kind, method and url_android
 * from them.
 */
using UnityEngine;

public class TMypageBanner : MonoBehaviour
{
    public string mypage_banner_id;
    public string event_id;
    public string file_name;
    public string link_kind;
    public string method;
    public string url_ios;
    public string url_android;
    public string visible;
}
