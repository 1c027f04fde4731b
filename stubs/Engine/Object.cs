// Stand-in for the Unity engine: UnityEngine.Object (fake null, Destroy, Find, Instantiate) and the serialization attributes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed, dying;
        string objName = "";

        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : objName;
            set { if (this is Component c && c.go != null) c.go.name = value; else objName = value ?? ""; }
        }

        // Unity's fake null: a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y)
        {
            bool xn = x is null || x.destroyed, yn = y is null || y.destroyed;
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        internal Object Copy() => (Object)MemberwiseClone();

        // Destruction happens at the end of the frame, as in Unity.
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed || obj.dying) return;
            obj.dying = true;
            Engine.PendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.go;
            // Unity applies this only to root GameObjects and warns otherwise, but here the keep
            // flag is set on any object's GameObject, parented or not.
            if (g != null) g.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Engine.FindAll(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) => Engine.FindAll(type).ToArray();

        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            switch (original)
            {
                case GameObject g: return (T)(Object)Engine.Clone(g, map);
                case Component c: Engine.Clone(c.go, map); return (T)map[c];
                default:
                    var o = original.Copy();
                    o.destroyed = o.dying = false;
                    o.name = original.name + "(Clone)";
                    return (T)o;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines) { }
    }
}
