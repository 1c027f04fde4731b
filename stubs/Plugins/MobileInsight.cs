// Stand-in for the Mobile Insight analytics SDK: the game's events are accepted and nothing is recorded or sent.
using System.Collections.Generic;

public enum MICurrencyType { JPY }

public class MobileInsightCurrency
{
    public void SetHardCurrency(MICurrencyType type) { }
}

public class MobileInsightItem
{
    public MobileInsightItem(string itemId, int quantity, int price) { }
}

public static class MobileInsight
{
    public static void SendLoginEvent(string name, bool success, string userId) { }
    public static void SendSignUpEvent(string name, bool success, string userId) { }
    public static void SendPurchaseEvent(MobileInsightCurrency currency, List<MobileInsightItem> items, string name, bool success, string startDate, string endDate) { }
}
