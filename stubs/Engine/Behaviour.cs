// Stand-in for the Unity engine: Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Setting enabled sends OnEnable or OnDisable through Engine only once the behaviour has woken
    /// on an active object. Stopping a coroutine only marks its Engine.Routines entry done, so it
    /// is dropped at that frame's coroutine pass.
    /// </summary>
    public abstract class Behaviour : Component
    {
        internal bool en = true, awoken, live;

        public bool enabled
        {
            get => en;
            set
            {
                if (en == value) return;
                en = value;
                if (!awoken || !go.activeInHierarchy) return;
                if (value) Engine.Activate(this); else Engine.Deactivate(this);
            }
        }
    }

    public abstract class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal int epoch; // bumped when the object goes inactive or is destroyed: its coroutines end

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(all).FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length <= 1 && typeof(IEnumerator).IsAssignableFrom(x.ReturnType));
                if (m == null) continue;
                IEnumerator it;
                try { it = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }); }
                catch (Exception e) { Engine.Error(e); return null; }
                return Engine.StartRoutine(this, it, methodName);
            }
            Engine.Line($"[error] Coroutine '{methodName}' couldn't be started!");
            return null;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in Engine.Routines) if (c.owner == this && c.name == methodName) c.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Engine.Routines) if (c.owner == this) c.done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator it;
        internal string name;
        internal int epoch, readyFrame;
        internal bool done;
        internal object wait;
        internal float until;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// This stub's AsyncOperation has no members, unlike Unity's, which exposes isDone and
    /// progress; a routine yielding one resumes on the next frame.
    /// </summary>
    public class AsyncOperation : YieldInstruction { }
}
