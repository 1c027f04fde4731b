/*
 * Starts the kits reported by the native side. impl.Initialize returns comma-separated
 * "Type.Method" names. Each name is resolved by reflection, an instance of its type is created,
 * and the method is invoked with no arguments. Names whose type, method or instance cannot be
 * obtained are skipped silently.
 */
using System;
using Fabric.Runtime;
using Fabric.Runtime.Internal;
using UnityEngine;
using System.Reflection;

namespace Fabric.Runtime
{
    public class Fabric
    {

        private static readonly Impl impl = Impl.Make();

        public static void Initialize()
        {
            var kits = impl.Initialize();
            if (string.IsNullOrEmpty(kits))
            {
                return;
            }

            var methods = kits.Split(',');
            foreach (var method in methods)
            {
                Initialize(method);
            }
        }

        internal static void Initialize(string kitMethod)
        {
            // Splits at the last dot so the namespace stays in the type name: "A.B.Init" gives
            // type "A.B" and method "Init".
            var index = kitMethod.LastIndexOf('.');
            var typename = kitMethod.Substring(0, index);
            var methodname = kitMethod.Substring(index + 1);

            var type = Type.GetType(typename);
            if (type == null)
            {
                return;
            }

            // Static methods are also invoked on the new instance, because reflection ignores the
            // target for them.
            var method = type.GetMethod(methodname, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            if (method == null)
            {
                return;
            }

            // ScriptableObject types have to be created through Unity rather than through their
            // constructor.
            var instance = (typeof(ScriptableObject).IsAssignableFrom(type))
                ? ScriptableObject.CreateInstance(type)
                : Activator.CreateInstance(type);

            if (instance == null)
            {
                return;
            }

            method.Invoke(instance, new System.Object[0]);
        }
    }
}
