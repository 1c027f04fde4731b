/*
 * Android implementation that asks the Java FabricInitializer class to initialize and returns its
 * comma-separated kit list.
 */
using UnityEngine;

namespace Fabric.Runtime.Internal
{
    internal class AndroidImpl : Impl
    {
        private static readonly AndroidJavaClass FabricInitializer = new AndroidJavaClass("io.fabric.unity.android.FabricInitializer");

        public override string Initialize()
        {
            return FabricInitializer.CallStatic<string>("JNI_InitializeFabric");
        }
    }
}
