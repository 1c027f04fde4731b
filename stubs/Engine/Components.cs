// Stand-in for the Unity engine: the engine components and assets (animation, audio, sprites, textures, bundles).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public float speed { get; set; } = 1f;
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where the trigger is set on the controller
        /// until a transition uses it.
        /// </summary>
        public void SetTrigger(string name) { }
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        internal override void OnCloned() => bools = new Dictionary<string, bool>(bools);
    }

    // Plays nothing: a clip played prints "[sound] <clip name>" and is playing for its length on the stand-in's
    // clock, at least through the next frame (a looping one until Stop). loop is a field, for a scene's entry.
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop;
        int playedFrame = -1;
        float endsAt;
        public bool isPlaying => playedFrame >= 0 && (loop || Engine.FrameCount <= playedFrame + 1 || Engine.Now < endsAt);
        public void Play()
        {
            if (clip is null) return;
            Engine.Line("[sound] " + clip.name);
            playedFrame = Engine.FrameCount;
            endsAt = Engine.Now + clip.length;
        }
        public void Stop() => playedFrame = -1;
        public void PlayOneShot(AudioClip clip) { if (!(clip is null)) Engine.Line("[sound] " + clip.name); }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which gives the clip's length in seconds, so a
        /// played clip counts as playing only through the next frame.
        /// </summary>
        public float length => 0f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public abstract class Renderer : Component { }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
        public Rect rect { get; private set; } = new Rect(0f, 0f, 1f, 1f);
        public Bounds bounds => new Bounds { size = new Vector3(rect.width / 100f, rect.height / 100f, 0f) };
        /// <summary>
        /// This stub ignores the texture and pivot, while Unity's sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect };
    }

    public abstract class Texture : Object
    {
        public int width { get; internal set; } = 1;
        public int height { get; internal set; } = 1;
    }

    // Keeps its bytes; the size is read from a PNG or JPEG header (1x1 otherwise).
    public sealed class Texture2D : Texture
    {
        internal byte[] data = new byte[0];
        internal Texture2D() { }

        internal Texture2D(byte[] bytes)
        {
            data = bytes;
            var d = bytes;
            int Be16(int i) => d[i] << 8 | d[i + 1];
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = Be16(16) << 16 | Be16(18);
                height = Be16(20) << 16 | Be16(22);
                return;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return;
            for (int i = 2; i + 9 < d.Length && d[i] == 0xFF;)
            {
                int m = d[i + 1];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { height = Be16(i + 5); width = Be16(i + 7); return; }
                i += 2 + Be16(i + 2);
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    // LoadAsset gives a blank asset named as asked.
    public sealed class AssetBundle : Object
    {
        internal AssetBundle() { }

        public T LoadAsset<T>(string name) where T : Object
        {
            var o = typeof(T) == typeof(GameObject) ? new GameObject(name, false) : (Object)Activator.CreateInstance(typeof(T), true);
            o.name = name;
            return (T)o;
        }

        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
