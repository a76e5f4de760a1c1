// Stand-ins for UnityEvent, Unity UI (Graphic, Image, Button) and TextMeshPro's UI text: plain data, no rendering.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = [];

        public void AddListener(UnityAction listener) => listeners.Add(listener);

        public void Invoke()
        {
            foreach (var listener in listeners.ToArray()) listener();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public struct Navigation
    {
        public enum Mode { None }

        public Mode mode;
    }

    /// <summary>
    /// Transition and navigation default to None here, since these enums hold no other value;
    /// Unity's Selectable starts with ColorTint and Automatic navigation.
    /// </summary>
    public class Selectable : MonoBehaviour
    {
        public enum Transition { None }

        public Graphic targetGraphic;
        public Transition transition;
        public Navigation navigation;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new();
    }
}

namespace TMPro
{
    public sealed class TMP_FontAsset : Object;

    public sealed class TMP_ColorGradient : Object;

    public struct VertexGradient;

    public enum FontStyles { Normal }

    public enum FontWeight { Regular }

    public enum TextAlignmentOptions { Center }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public FontStyles fontStyle;
        public FontWeight fontWeight;
        public bool enableVertexGradient, extraPadding, overrideColorTags;
        public VertexGradient colorGradient;
        public TMP_ColorGradient colorGradientPreset;
        public float fontSize;
        public TextAlignmentOptions alignment;
    }
}
