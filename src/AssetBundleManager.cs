using UnityEngine;

/// <summary>
/// Remembers, per bundle file name, the version last downloaded, so screens that load the open
/// event's bundles later ask the cache for that same version. Kept in PlayerPrefs across runs.
/// </summary>
public class AssetBundleManager : AbsAssetBundleManager
{
	private const string VERSION_KEY = "asset_bundle_version_";

	/// <summary>
	/// The version recorded for fileName, or 0 when none has been downloaded yet.
	/// </summary>
	public static int GetCurrentVersion(string fileName)
	{
		return PlayerPrefs.GetInt(VERSION_KEY + fileName, 0);
	}

	public static void SetCurrentVersion(string fileName, int version)
	{
		PlayerPrefs.SetInt(VERSION_KEY + fileName, version);
		PlayerPrefs.Save();
	}
}
