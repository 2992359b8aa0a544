// Stand-in for UnityEngine's Transform, RectTransform and RectTransformUtility (Unity cannot run here): the hierarchy,
// positions (world = parent position + parent lossy scale * local; rotation is kept but not applied to positions) and
// screen mapping through the canvas root (screen = (world - root position) / root lossy scale + screen centre).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent => parentTransform;

        public int childCount => children.Count;

        public Vector3 localPosition
        {
            get => localPos;
            set => localPos = value;
        }

        public Vector3 position
        {
            get => parentTransform is null ? localPos : parentTransform.position + Vector3.Mul(parentTransform.lossyScale, localPos);
            set => localPos = parentTransform is null ? value : Vector3.Div(value - parentTransform.position, parentTransform.lossyScale);
        }

        public Vector3 localScale
        {
            get => localScl;
            set => localScl = value;
        }

        public Vector3 lossyScale => parentTransform is null ? localScl : Vector3.Mul(parentTransform.lossyScale, localScl);

        public Quaternion localRotation
        {
            get => localRot;
            set => localRot = value;
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRot.eulerAngles;
            set => localRot = Quaternion.Euler(value);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        // worldPositionStays: keep world position, rotation and lossy scale; else keep the local values.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform))
            {
                return;
            }
            Vector3 worldPos = position, worldScale = lossyScale;
            Quaternion worldRot = rotation;
            bool wasActive = go.activeInHierarchy;
            if (parentTransform is null)
            {
                EngineHost.roots.Remove(go);
            }
            else
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = parent;
            if (parent is null)
            {
                if (go.inScene)
                {
                    EngineHost.roots.Add(go);
                }
            }
            else
            {
                parent.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                localScl = parent is null ? worldScale : Vector3.Div(worldScale, parent.lossyScale);
            }
            EngineHost.HierarchyActiveChanged(go, wasActive);
        }

        // Children by name, one '/' segment a level, inactive ones included.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string segment in n.Split('/'))
            {
                t = t.children.Find(c => c.go.name == segment);
                if (t is null)
                {
                    return null;
                }
            }
            return t;
        }

        public Transform GetChild(int index) => children[index];

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>
        /// For an object at the top of the hierarchy this stub changes nothing, whereas Unity
        /// reorders it among the scene's root objects.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (parentTransform is null)
            {
                return;
            }
            List<Transform> siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        internal void CopyLocalsFrom(Transform source)
        {
            localPos = source.localPos;
            localRot = source.localRot;
            localScl = source.localScl;
        }
    }

    public sealed class RectTransform : Transform
    {
        internal RectTransform()
        {
        }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Only sizeDelta and pivot are used, which matches Unity only when anchorMin equals
        /// anchorMax; when the anchors differ, Unity also adds the anchored share of the parent
        /// rect to the size.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        internal void CopyFrom(RectTransform source)
        {
            CopyLocalsFrom(source);
            sizeDelta = source.sizeDelta;
            anchorMin = source.anchorMin;
            anchorMax = source.anchorMax;
            pivot = source.pivot;
        }
    }

    public static class RectTransformUtility
    {
        private static readonly Vector2 screenCentre = new Vector2(Screen.width / 2f, Screen.height / 2f);

        /// <summary>
        /// This stub ignores the camera and always returns true; Unity projects through the camera
        /// for canvases not in overlay mode and returns false when the screen ray misses the
        /// rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Transform root = CanvasRoot(rect);
            Vector3 offset = screenPoint - screenCentre;
            Vector3 world = root is null ? offset : root.position + Vector3.Mul(root.lossyScale, offset);
            localPoint = Vector3.Div(world - rect.position, rect.lossyScale);
            return true;
        }

        /// <summary>
        /// The camera is ignored here too, whereas Unity uses it for camera and world-space
        /// canvases.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p);
            Rect r = rect.rect;
            return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
        }

        // Where the object's position appears on the 1920x1080 screen.
        internal static Vector2 WorldToScreen(Transform t)
        {
            Transform root = CanvasRoot(t);
            Vector3 world = t.position;
            Vector2 local = root is null ? world : Vector3.Div(world - root.position, root.lossyScale);
            return local + screenCentre;
        }

        // The topmost ancestor (or itself) holding a Canvas: the canvas the object is drawn on.
        private static Transform CanvasRoot(Transform t)
        {
            Transform root = null;
            for (; !(t is null); t = t.parentTransform)
            {
                if (t.go.GetComponent<Canvas>() != null)
                {
                    root = t;
                }
            }
            return root;
        }
    }
}
