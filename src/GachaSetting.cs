/// <summary>
/// Bundles gacha, item and gacha sample arrays, each null until assigned.
/// </summary>
public class GachaSetting
{
	public TGacha[] t_gacha;
	public TItem[] t_item;
	public TGachaSample[] t_gacha_sample;
}
