using UnityEngine;

/// <summary>
/// Base of the asset bundle bookkeeping; names the bundle categories.
/// </summary>
public abstract class AbsAssetBundleManager
{
	/// <summary>
	/// Bundle categories. A category's number also serves as the cache version of bundles that
	/// carry no version of their own, such as the event talk backgrounds.
	/// </summary>
	public enum CategoryBunlde
	{
		events
	}
}
