// Stand-in for Unity's Android plug-in bridge (AndroidJavaClass, AndroidJavaObject): no Java runs here, so every call
// does nothing and every value asked for is default(T) (null for strings and objects; Fabric then starts no kits).
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        protected readonly string className;
        protected AndroidJavaObject(string className) { this.className = className; }

        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
