// Stand-in for the Unity engine: GameObject, Component, Transform and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool self = true, keep, asset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        // scene == false: an asset (a prefab), outside every scene and every search; its behaviours never wake.
        internal GameObject(string name, bool scene)
        {
            this.name = name;
            asset = !scene;
            // Every object here gets a RectTransform, where Unity gives a plain GameObject a
            // Transform.
            transform = new RectTransform { go = this };
            comps.Add(transform);
            if (scene) Engine.All.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (transform.par == null ? !asset : transform.par.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            if (was != activeInHierarchy) Engine.Propagate(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            comps.Add(c);
            Engine.Fill(c);
            if (c is MonoBehaviour m && Engine.Ticks(m)) Engine.Ticking.Add(m);
            if (c is Behaviour b && activeInHierarchy) Engine.Activate(b);
            return c;
        }

        public T GetComponent<T>() => (T)(object)Get(typeof(T));
        public Component GetComponent(Type type) => Get(type);

        // A component the scene lacks is there, blank, when it is an engine (stand-in) type; a game type is not.
        internal Component Get(Type t)
        {
            foreach (var c in comps) if (t.IsInstanceOfType(c) && !c.destroyed) return c;
            // Unity's GetComponent gives null for any missing component, but this stub instead
            // adds and returns a blank one when the type is a concrete engine component.
            bool blank = t.IsClass && !t.IsAbstract && typeof(Component).IsAssignableFrom(t) && t.Assembly == Engine.StubAsm;
            return blank ? AddComponent(t) : null;
        }

        // The object at that name or path (active ones first), else a blank one made at that path.
        public static GameObject Find(string name)
        {
            var p = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return null;
            GameObject hit = null, first = null;
            for (int i = 0; i < Engine.All.Count; i++)
            {
                var g = Engine.All[i];
                if (g.destroyed || g.name != p[0] || (name[0] == '/' && g.transform.par != null)) continue;
                first ??= g;
                var t = g.transform.Walk(p, false);
                if (t == null || (hit != null && hit.activeInHierarchy)) continue;
                hit = t.go;
            }
            // Unity's GameObject.Find returns only active objects and null when nothing matches,
            // but here an inactive match can be returned and a missing path is created.
            return hit ?? (first ?? new GameObject(p[0])).transform.Walk(p, true).go;
        }
    }

    public abstract class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        internal virtual void OnCloned() { }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();
        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        // No rotation or scale in the stand-in: a world position is the sum of the local ones.
        public Vector3 position
        {
            get => par == null ? localPosition : Add(par.position, localPosition, 1);
            set => localPosition = par == null ? value : Add(value, par.position, -1);
        }
        static Vector3 Add(Vector3 a, Vector3 b, float s) => new Vector3(a.x + s * b.x, a.y + s * b.y, a.z + s * b.z);

        public void Translate(float x, float y, float z) => localPosition = Add(localPosition, new Vector3(x, y, z), 1);

        public Transform parent { get => par; set => SetParent(value); }

        public void SetParent(Transform p)
        {
            if (p == this) return;
            bool was = go.activeInHierarchy;
            var world = position;
            Attach(p);
            position = world;
            if (was != go.activeInHierarchy) Engine.Propagate(go, !was);
        }

        internal void Attach(Transform p)
        {
            par?.kids.Remove(this);
            par = p;
            p?.kids.Add(this);
        }

        public int childCount => kids.Count;
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        public void SetSiblingIndex(int index)
        {
            if (par == null) return;
            par.kids.Remove(this);
            par.kids.Insert(Math.Clamp(index, 0, par.kids.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        // The child at that path ('/'-separated), made blank where the scene lacks it.
        public Transform Find(string name) => Walk(name.Split('/', StringSplitOptions.RemoveEmptyEntries), true, 0);
        /// <summary>
        /// Unity's Transform.Find returns null for a missing child, but this one, through Walk with
        /// create set, makes the child.
        /// </summary>
        public Transform FindChild(string name) => Find(name);

        internal Transform Walk(string[] path, bool create, int from = 1)
        {
            var t = this;
            for (int i = from; i < path.Length && t != null; i++)
                t = t.kids.FirstOrDefault(k => !k.destroyed && k.name == path[i]) ?? (create ? Engine.Child(t.go, path[i]).transform : null);
            return t;
        }

        internal virtual void CopyFrom(Transform t) { localPosition = t.localPosition; localScale = t.localScale; }
    }

    public class RectTransform : Transform
    {
        internal RectTransform() { }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            if (t is RectTransform r) { sizeDelta = r.sizeDelta; offsetMin = r.offsetMin; offsetMax = r.offsetMax; }
        }
    }
}
