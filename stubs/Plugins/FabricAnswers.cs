// Stand-in for the Fabric Answers kit (analytics): the game's events are accepted and nothing is recorded or sent.
namespace Fabric.Answers
{
    public static class Answers
    {
        public static void LogContentView(string contentName, string contentType, string contentId) { }
        public static void LogLogin(string method, bool success) { }
        public static void LogSignUp(string method, bool success) { }
        public static void LogPurchase(decimal price, string currency, bool success, string itemName, string itemType, string itemId) { }
        public static void LogCustom(string eventName) { }
    }
}
