// Stand-in for the Unity player (Unity cannot run here): what a host program or test calls to run the game — scenes,
// the frame clock, pointer input, object lookup by path and a text print of the tree in place of the renderer.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        private static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        private static readonly List<AsyncOperation> pendingLoads = new List<AsyncOperation>();

        // Every exception thrown by game code that the engine called (also printed to stderr).
        public static List<Exception> Errors { get; } = new List<Exception>();

        // URLs passed to Application.OpenURL.
        public static List<string> OpenedUrls { get; } = new List<string>();

        // Set by Application.Quit.
        public static bool QuitRequested { get; internal set; }

        // Raised once a frame, after Update, with Time.deltaTime (the DOTween stand-in runs its tweens here).
        internal static event Action<float> OnFrameUpdate;

        // Raised by Reset (stand-ins with state of their own clear it here).
        internal static event Action OnReset;

        // A scene is code that creates its root objects (new GameObject, AddComponent).
        public static void RegisterScene(int buildIndex, Action build)
        {
            scenes[buildIndex] = build;
        }

        // Destroys every object of the current scene at once, then builds the scene.
        public static void LoadScene(int buildIndex)
        {
            if (!scenes.TryGetValue(buildIndex, out Action build))
            {
                throw new ArgumentException($"Scene {buildIndex} is not registered.");
            }
            foreach (GameObject root in roots.ToArray())
            {
                DestroyNow(root);
            }
            Compact();
            build();
        }

        internal static AsyncOperation LoadSceneAsync(int buildIndex)
        {
            AsyncOperation operation = new AsyncOperation(buildIndex);
            pendingLoads.Add(operation);
            return operation;
        }

        // Runs ceil(seconds * 60) frames; none after Application.Quit, as the player stops.
        public static void Step(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds * 60 - 1e-4);
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Frame();
            }
        }

        // One frame of 1/60 s: Start, Update, tweens, Invoke and coroutines, LateUpdate, scene loads, destruction.
        public static void Frame()
        {
            frameCount++;
            RunStarts();
            RunUpdates(updating, false);
            if (OnFrameUpdate != null)
            {
                foreach (Action<float> handler in OnFrameUpdate.GetInvocationList())
                {
                    Call(() => handler(Time.deltaTime));
                }
            }
            RunInvokes();
            RunCoroutines();
            RunUpdates(lateUpdating, true);
            foreach (AsyncOperation operation in pendingLoads.ToArray())
            {
                if (operation.allowSceneActivation)
                {
                    pendingLoads.Remove(operation);
                    Call(() => LoadScene(operation.sceneIndex));
                    operation.isDone = true;
                }
            }
            RunDestroys();
        }

        // Pointer down, then a frame with the mouse button down; pointer up and click (on release, as Unity: that frame the
        // button is no longer "down"), then a frame. Each goes to the first object from go up that has an active and
        // enabled handler. False (and nothing happens) if go is missing or inactive.
        public static bool Click(GameObject go)
        {
            if (!go || !go.activeInHierarchy)
            {
                return false;
            }
            PointerEventData data = new PointerEventData { position = RectTransformUtility.WorldToScreen(go.transform) };
            Input.mouseDown = true;
            try
            {
                Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
                Frame();
            }
            finally
            {
                Input.mouseDown = false;
            }
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            Frame();
            return true;
        }

        // Pointer down, begin drag, ten drag steps of dx/10 screen pixels (a frame after each), end drag, pointer up.
        public static bool Drag(GameObject go, float dx)
        {
            if (!go || !go.activeInHierarchy)
            {
                return false;
            }
            Vector2 start = RectTransformUtility.WorldToScreen(go.transform);
            PointerEventData data = new PointerEventData { position = start };
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Send<IBeginDragHandler>(go, h => h.OnBeginDrag(data));
            for (int i = 1; i <= 10; i++)
            {
                data.delta = new Vector2(dx / 10, 0f);
                data.position = new Vector2(start.x + dx * i / 10, start.y);
                Send<IDragHandler>(go, h => h.OnDrag(data));
                Frame();
            }
            data.delta = Vector2.zero;
            Send<IEndDragHandler>(go, h => h.OnEndDrag(data));
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            return true;
        }

        // The EventSystem's rule: the first object from go up with an active and enabled T gets it, on all such components.
        private static void Send<T>(GameObject go, Action<T> call) where T : class
        {
            for (Transform t = go.transform; !(t is null); t = t.parentTransform)
            {
                bool handled = false;
                foreach (Component c in t.go.components.ToArray())
                {
                    if (c is T handler && c is Behaviour b && b.IsActiveAndEnabled)
                    {
                        handled = true;
                        Call(() => call(handler));
                    }
                }
                if (handled)
                {
                    return;
                }
            }
        }

        // PATH from the scene root "Canvas": segments split on '/', "Name[n]" = the n-th active child of that name, a plain
        // name = the first active child of that name, else the first inactive one. A child's own name may hold '/', so
        // the longest run of segments naming a child is tried first. Null if nothing matches.
        public static GameObject Find(string path)
        {
            GameObject canvas = null;
            foreach (GameObject root in roots)
            {
                if (root.name == "Canvas" && (canvas == null || (root.active && !canvas.active)))
                {
                    canvas = root;
                }
            }
            if (canvas == null)
            {
                return null;
            }
            string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            return Resolve(canvas.transform, segments, 0)?.go;
        }

        private static Transform Resolve(Transform node, string[] segments, int first)
        {
            if (first == segments.Length)
            {
                return node;
            }
            for (int count = segments.Length - first; count >= 1; count--)
            {
                Transform child = Child(node, string.Join("/", segments, first, count));
                Transform found = child is null ? null : Resolve(child, segments, first + count);
                if (!(found is null))
                {
                    return found;
                }
            }
            return null;
        }

        private static Transform Child(Transform node, string name)
        {
            int open = name.LastIndexOf('[');
            if (name.EndsWith("]") && open > 0 && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out int index))
            {
                string baseName = name.Substring(0, open);
                bool named = false;
                foreach (Transform c in node.children)
                {
                    if (c.go.name == baseName)
                    {
                        named = true;
                        if (c.go.active && index-- == 0)
                        {
                            return c;
                        }
                    }
                }
                if (named)
                {
                    return null;
                }
            }
            return node.children.Find(c => c.go.name == name && c.go.active) ?? node.children.Find(c => c.go.name == name);
        }

        // The renderer's stand-in: the active tree from root (null: every scene root), one object a line, two spaces a
        // level, with the text of Texts, the sprite of Images, colours other than white, the Animator state and
        // behaviours that are off.
        public static string Print(GameObject root)
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject go in root is null ? roots.ToArray() : new[] { root })
            {
                if (go)
                {
                    Print(go, 0, sb);
                }
            }
            return sb.ToString();
        }

        private static void Print(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.active)
            {
                return;
            }
            sb.Append(' ', depth * 2).Append(go.name);
            foreach (Component c in go.components)
            {
                if (c is Text text && text.text.Length > 0)
                {
                    sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
                }
                if (c is Image image && image.sprite)
                {
                    sb.Append(" <").Append(image.sprite.name).Append('>');
                }
                if (c is Graphic graphic && graphic.color.ToHex() != "FFFFFFFF")
                {
                    sb.Append(" #").Append(graphic.color.ToHex());
                }
                if (c is Animator animator && animator.state != null)
                {
                    sb.Append(" {").Append(animator.state).Append('}');
                }
                if (c is Behaviour b && !b.enabled)
                {
                    sb.Append(" (").Append(c.GetType().Name).Append(" off)");
                }
            }
            sb.Append('\n');
            foreach (Transform child in go.transform.children)
            {
                Print(child.go, depth + 1, sb);
            }
        }

        // For tests: an empty engine — no objects, scenes, loads, invokes, coroutines; clock 0; Random seeded 0; no
        // errors, URLs or quit; logging on; PlayerPrefs and Resources read afresh.
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray())
            {
                DestroyNow(root);
            }
            roots.Clear();
            scenes.Clear();
            pendingLoads.Clear();
            invokes.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            toStart.Clear();
            updating.Clear();
            lateUpdating.Clear();
            needsCompaction = false;
            frameCount = 0;
            Input.mouseDown = false;
            Random.Reseed();
            Errors.Clear();
            OpenedUrls.Clear();
            QuitRequested = false;
            Debug.unityLogger.logEnabled = true;
            PlayerPrefs.Reload();
            Resources.Clear();
            OnReset?.Invoke();
        }
    }
}
