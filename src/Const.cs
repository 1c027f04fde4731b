/// <summary>
/// Server root. The request classes append the API path ("api/16/splash.php" and so on), so the
/// value ends with a slash.
/// </summary>
public static class Const
{
	public const string serverAddres = "https://game.example/";
}
