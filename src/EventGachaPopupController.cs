using UnityEngine;

/// <summary>
/// The event gacha's popups (item list, item detail, single and five results with their
/// backdrops). They work as the limited gacha's do, so this is LimitedGachaPopupController with
/// the event gacha's own popup objects wired in.
/// </summary>
public class EventGachaPopupController : LimitedGachaPopupController
{
}
