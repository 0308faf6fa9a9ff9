// Stand-in for Unity's UI and event types (part of the engine, not rebuilt): state only, no drawing
// and no layout.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which resizes the RectTransform to the sprite's
        /// native pixel size.
        /// </summary>
        public void SetNativeSize()
        {
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public float value;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public void SetLayoutHorizontal()
        {
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty here, while Unity recalculates the layout under the given root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
