/*
 * Base implementation. Make returns the Android one, and the fallback only logs and returns an
 * empty string, meaning no kits.
 */
using Fabric.Internal.Runtime;

namespace Fabric.Runtime.Internal
{
    internal class Impl
    {
        protected const string Name = "Fabric";

        public static Impl Make()
        {
            return new AndroidImpl();
        }

        public virtual string Initialize()
        {
            Utils.Log(Name, "Method Initialize () is unimplemented on this platform");
            return string.Empty;
        }
    }
}
