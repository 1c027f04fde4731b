// Stand-in for the Unity engine: UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems (nothing is drawn; Text prints).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        internal List<UnityAction> calls = new List<UnityAction>();
        public void RemoveAllListeners() => calls.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);

        // Each listener's exception is printed and the rest still run, as Unity does.
        public void Invoke()
        {
            foreach (var call in calls.ToArray())
                try { call(); } catch (Exception e) { Engine.Error(e); }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
    }

    public class PointerEventData { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public abstract class MaskableGraphic : Graphic { }

    // Setting a different text prints "[text] <path>: <text>".
    public class Text : MaskableGraphic
    {
        string value = "";
        public string text
        {
            get => value;
            set
            {
                value ??= "";
                if (value == this.value) return;
                this.value = value;
                Engine.Line($"[text] {Engine.PathOf(transform)}: {value}");
            }
        }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;
    }

    // Giving it a sprite prints "[image] <path>: <sprite name>". The scene's art being absent, it starts with a
    // blank placeholder sprite.
    public class Image : MaskableGraphic
    {
        Sprite value = new Sprite();
        public Sprite sprite
        {
            get => value;
            set
            {
                if (ReferenceEquals(value, this.value)) return;
                this.value = value;
                if (!(value is null)) Engine.Line($"[image] {Engine.PathOf(transform)}: {value.name}");
            }
        }
        public float fillAmount { get; set; } = 1f;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
        };
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        internal override void OnCloned() => onClick = new ButtonClickedEvent(); // listeners added by code are not copied
    }

    public class Slider : Selectable
    {
        public float value { get; set; }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    public class ScrollRect : UIBehaviour
    {
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 normalizedPosition { get; set; }
        public float verticalNormalizedPosition
        {
            get => normalizedPosition.y;
            set => normalizedPosition = new Vector2(normalizedPosition.x, value);
        }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
    }

    public class Mask : UIBehaviour { }
}
