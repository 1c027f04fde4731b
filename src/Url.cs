/// <summary>
/// Full endpoint URLs of the requests that do not name their php file themselves. Each file is
/// named after the data it answers, as the other endpoints of the same API are.
/// </summary>
public static class Url
{
	// Character status for every character; the answer's key is t_user_chara (CharaAPI).
	public const string CHARA = HttpHost.API_BASE + "t_user_chara.php";
	// Normal gacha setting and draws (GachaAPI); limited_gacha.php is its limited counterpart.
	public const string GACHA = HttpHost.API_BASE + "gacha.php";
	// Lists of the asset bundles to download (DownloadAPI).
	public const string DOWNLOAD = HttpHost.API_BASE + "download.php";
}
