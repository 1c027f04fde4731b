/*
 * Writes a debug-level message to the Android log through JNI, tagged with the kit name.
 */
using UnityEngine;

namespace Fabric.Internal.Runtime
{
    public static class Utils
    {
        public static void Log(string kit, string message)
        {
            var androidLogClass = new AndroidJavaClass("android.util.Log");
            androidLogClass.CallStatic<int>("d", kit, message);
        }
    }
}
