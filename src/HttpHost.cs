/// <summary>
/// Base URLs of the API and of the image folders that ResRequest appends file names to. The image
/// folders follow the layout of the asset server that the rest of the code already uses: the
/// event images sit under IMAGE_BASE + "event/&lt;id&gt;/" in folders such as "gacha/", "item/stamp/",
/// "still/thum/" or "talk/icon/", and the general images sit in the same folders directly under
/// IMAGE_BASE, beside the "item/avatar/assetbundle/" and "item/background/freetalk/assetbundle/"
/// bundle folders.
/// </summary>
public static class HttpHost
{
	public const string API_BASE = Const.serverAddres + "api/16/";

	public const string IMAGE_BASE = "https://game.example/assets/";

	// Shop
	public const string IMAGE_PRODUCT_COIN = IMAGE_BASE + "product/coin/";

	// Banners
	public const string IMAGE_BANNER = IMAGE_BASE + "banner/";
	public const string IMAGE_BANNER_MYPAGE = IMAGE_BASE + "banner/mypage/";
	public const string IMAGE_BANNER_TALK = IMAGE_BASE + "banner/talk/";
	public const string IMAGE_BANNER_SPECIAL = IMAGE_BASE + "banner/special/";

	// Talk
	public const string IMAGE_GROUP_ICON = IMAGE_BASE + "talk/icon/";
	public const string IMAGE_TALK = IMAGE_BASE + "talk/images/";
	public const string IMAGE_TALK_THUM = IMAGE_BASE + "talk/images/thumb/";

	// Gacha
	public const string IMAGE_GATCHA = IMAGE_BASE + "gacha/";
	public const string IMAGE_GATCHA_SAMPLE = IMAGE_BASE + "gacha/sample/";
	public const string IMAGE_LIMITED_GATCHA = IMAGE_BASE + "limited_gacha/";
	public const string IMAGE_LIMITED_GATCHA_SAMPLE = IMAGE_BASE + "limited_gacha/sample/";

	// Items
	public const string IMAGE_ITEM_GATCHA = IMAGE_BASE + "item/gacha/";
	public const string IMAGE_ITEM_STAMP = IMAGE_BASE + "item/stamp/";
	public const string IMAGE_ITEM_CHANGE = IMAGE_BASE + "item/change/";
	public const string IMAGE_ITEM_AVATAR_ASSET_BANDLE = IMAGE_BASE + "item/avatar/assetbundle/";
	public const string IMAGE_ITEM_PROFILE = IMAGE_BASE + "item/profile/";
	public const string IMAGE_ITEM_BG_FREETALK_THUM = IMAGE_BASE + "item/background/freetalk/thum/";

	// Stills
	public const string IMAGE_STILL_THUM = IMAGE_BASE + "still/thum/";
	public const string IMAGE_STILL_IMG = IMAGE_BASE + "still/image/";
	public const string IMAGE_STILL_SAMPLE = IMAGE_BASE + "still/sample/";
}
