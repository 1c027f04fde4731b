/// <summary>
/// Build settings.
/// </summary>
public static class AppConfig
{
	/// <summary>
	/// Gates AppUtil.Log; off in a release build.
	/// </summary>
	public static bool isDebug = false;

	/// <summary>
	/// The API version the requests are written for: the "16" of their "api/16/" path. Callers
	/// int.Parse it to switch on features of version 4 and later.
	/// </summary>
	public static string GetApiVersion ()
	{
		return "16";
	}
}
