/// <summary>
/// Seven public string fields for one asset bundle record, each null until set.
/// </summary>
public class AssetBundles
{
	public string asset_bundle_id,
	scene_name,
	game_object_name,
	file_name,
	version,
	character_id,
	kind;
}
