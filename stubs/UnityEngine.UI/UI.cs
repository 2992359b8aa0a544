// Stand-in for UnityEngine.UI (Unity cannot run here): the UI components hold their state (colour, sprite, text, fill);
// EngineHost.Print shows it in place of drawing. No layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color graphicColor = Color.white;
        private Material graphicMaterial;

        public virtual Color color
        {
            get => graphicColor;
            set => graphicColor = value;
        }

        // Created on first read.
        public virtual Material material => graphicMaterial ?? (graphicMaterial = new Material());
    }

    public class Image : Graphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }
    }

    public class RawImage : Graphic
    {
    }

    public class Text : Graphic
    {
        private string content = "";

        // null reads back as "", as Unity.
        public virtual string text
        {
            get => content;
            set => content = value ?? "";
        }
    }

    // A drag moves the content (the default child Viewport/Content: prefabs here hold no references) with the pointer.
    public class ScrollRect : UIBehaviour, IDragHandler
    {
        public void OnDrag(PointerEventData eventData)
        {
            Transform content = transform.Find("Viewport/Content");
            content.localPosition = content.localPosition + (Vector3)eventData.delta;
        }

        // No inertial scrolling is simulated, so there is never movement to stop.
        public void StopMovement()
        {
        }
    }

    // Concrete so that prefabs can hold it; only its enabled flag matters here.
    public class LayoutGroup : UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        // No layout is computed here: children keep the positions the code gives them.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
