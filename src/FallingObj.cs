/// <summary>
/// Falling objects of an event. The snake_case strings come from JSON and are float.Parse'd by
/// EventManager.SetOpenEventData into the float fields the generator and the objects read.
/// </summary>
public class FallingObj
{
	public string generate_span;
	public string fall_speed;
	public string shake_speed;
	public string[] asset_bundles;

	public float GenerateSpan;
	public float FallSpeed;
	public float ShakeSpeed;
}
