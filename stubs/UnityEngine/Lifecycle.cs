// Stand-in for Unity's player loop (Unity cannot run here): the scene's root objects, Awake/Start/Update/LateUpdate,
// coroutines, Invoke, deferred Destroy and Instantiate's cloning. The host-facing half is EngineHost.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        private sealed class Messages
        {
            internal MethodInfo awake;
            internal MethodInfo start;
            internal MethodInfo update;
            internal MethodInfo lateUpdate;
        }

        private sealed class PendingInvoke
        {
            internal MonoBehaviour target;
            internal MethodInfo method;
            internal double due;
        }

        private const double TimeTolerance = 1e-4;

        internal static int frameCount;
        internal static readonly List<GameObject> roots = new List<GameObject>();

        private static List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        private static List<MonoBehaviour> startBuffer = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> updating = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> lateUpdating = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> snapshot = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Coroutine> coroutineSnapshot = new List<Coroutine>();
        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        private static readonly Dictionary<(Type, string), MethodInfo> invokeCache = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, FieldInfo[]> referenceFields = new Dictionary<Type, FieldInfo[]>();
        private static bool needsCompaction;

        /// <summary>
        /// Game time is frameCount / 60, so each frame lasts exactly 1/60 s and frame 90 reads as
        /// 1.5 s. In Unity, Time.time follows the real length of frames instead.
        /// </summary>
        internal static double Now => frameCount / 60.0;

        // Records an exception thrown by game code the engine called; the frame goes on, as in Unity.
        internal static void ReportError(Exception ex)
        {
            if (ex is TargetInvocationException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            Errors.Add(ex);
            Console.Error.WriteLine("Exception: " + ex);
        }

        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        // ---- lifecycle ----

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed)
            {
                return;
            }
            mb.awoken = true;
            Messages m = MessagesOf(mb.GetType());
            mb.startMessage = Bind(mb, m.start);
            mb.updateMessage = Bind(mb, m.update);
            mb.lateUpdateMessage = Bind(mb, m.lateUpdate);
            if (m.start != null || m.update != null || m.lateUpdate != null)
            {
                toStart.Add(mb);
            }
            if (m.update != null)
            {
                updating.Add(mb);
            }
            if (m.lateUpdate != null)
            {
                lateUpdating.Add(mb);
            }
            if (m.awake != null)
            {
                Call(Bind(mb, m.awake));
            }
        }

        // Awake for every not yet awoken behaviour under go that is active in the scene: parents first, components in order.
        private static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.awoken && go.activeInHierarchy)
                {
                    Awake(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                AwakeTree(child.go);
            }
        }

        // After SetActive or SetParent: newly active objects wake up; newly inactive ones lose their coroutines, and
        // their Animators go back to the default state, as Unity's do when disabled.
        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (isActive && !wasActive)
            {
                AwakeTree(go);
            }
            else if (wasActive && !isActive)
            {
                foreach (Coroutine c in coroutines)
                {
                    if (!c.done && IsUnder(c.owner.go, go))
                    {
                        Finish(c);
                    }
                }
                ResetAnimators(go);
            }
        }

        private static void ResetAnimators(GameObject go)
        {
            foreach (Component c in go.components)
            {
                (c as Animator)?.ResetState();
            }
            foreach (Transform child in go.transform.children)
            {
                ResetAnimators(child.go);
            }
        }

        private static bool IsUnder(GameObject go, GameObject ancestor)
        {
            for (Transform t = go.transform; !(t is null); t = t.parentTransform)
            {
                if (ReferenceEquals(t.go, ancestor))
                {
                    return true;
                }
            }
            return false;
        }

        private static Messages MessagesOf(Type type)
        {
            if (!messageCache.TryGetValue(type, out Messages m))
            {
                m = new Messages
                {
                    awake = FindMessage(type, "Awake"),
                    start = FindMessage(type, "Start"),
                    update = FindMessage(type, "Update"),
                    lateUpdate = FindMessage(type, "LateUpdate"),
                };
                messageCache[type] = m;
            }
            return m;
        }

        // A parameterless void method of that name on the type or a base type, any access level.
        private static MethodInfo FindMessage(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                // Only void methods count here, so a Start declared as returning IEnumerator is
                // never run. Unity runs such a Start as a coroutine.
                if (method != null && method.ReturnType == typeof(void) && !method.IsGenericMethodDefinition)
                {
                    return method;
                }
            }
            return null;
        }

        private static Action Bind(MonoBehaviour mb, MethodInfo method)
        {
            return method == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), mb, method);
        }

        private static void RunStarts()
        {
            List<MonoBehaviour> batch = toStart;
            toStart = startBuffer;
            foreach (MonoBehaviour mb in batch)
            {
                if (mb.destroyed)
                {
                    continue;
                }
                if (!mb.IsActiveAndEnabled)
                {
                    toStart.Add(mb);
                    continue;
                }
                mb.started = true;
                if (mb.startMessage != null)
                {
                    Call(mb.startMessage);
                }
            }
            batch.Clear();
            startBuffer = batch;
        }

        private static void RunUpdates(List<MonoBehaviour> list, bool late)
        {
            Compact();
            snapshot.Clear();
            snapshot.AddRange(list);
            foreach (MonoBehaviour mb in snapshot)
            {
                if (mb.started && mb.IsActiveAndEnabled)
                {
                    Call(late ? mb.lateUpdateMessage : mb.updateMessage);
                }
            }
        }

        private static void Compact()
        {
            if (needsCompaction)
            {
                needsCompaction = false;
                updating.RemoveAll(mb => mb.destroyed);
                lateUpdating.RemoveAll(mb => mb.destroyed);
                invokes.RemoveAll(i => i.target.destroyed);
            }
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopRoutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (!c.done && ReferenceEquals(c.owner, owner))
                {
                    Finish(c);
                }
            }
        }

        private static void Finish(Coroutine c)
        {
            c.done = true;
        }

        // Runs the routine to its next yield and notes what it waits for (at least until the next frame).
        private static void Advance(Coroutine c)
        {
            c.operation = null;
            c.resumeTime = 0;
            c.resumeFrame = frameCount + 1;
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception ex)
            {
                ReportError(ex);
                more = false;
            }
            if (c.done)
            {
                return;
            }
            if (!more)
            {
                Finish(c);
                return;
            }
            // Any other yielded value waits one frame only, and that includes a Coroutine or an
            // IEnumerator. Unity waits for a yielded coroutine or enumerator to finish before
            // resuming.
            switch (c.routine.Current)
            {
                case WaitForSeconds wait:
                    c.resumeTime = Now + wait.seconds;
                    break;
                case AsyncOperation operation:
                    c.operation = operation;
                    break;
            }
        }

        private static bool Ready(Coroutine c)
        {
            if (frameCount < c.resumeFrame)
            {
                return false;
            }
            if (c.operation != null)
            {
                return c.operation.isDone;
            }
            return Now >= c.resumeTime - TimeTolerance;
        }

        private static void RunCoroutines()
        {
            coroutineSnapshot.Clear();
            coroutineSnapshot.AddRange(coroutines);
            foreach (Coroutine c in coroutineSnapshot)
            {
                if (!c.done && Ready(c))
                {
                    Advance(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour target, string methodName, float delay)
        {
            Type type = target.GetType();
            if (!invokeCache.TryGetValue((type, methodName), out MethodInfo method))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(methodName, flags, null, Type.EmptyTypes, null);
                }
                invokeCache[(type, methodName)] = method;
            }
            if (method == null)
            {
                Debug.LogError($"Trying to Invoke method: {type.Name}.{methodName} couldn't be called.");
                return;
            }
            invokes.Add(new PendingInvoke { target = target, method = method, due = Now + delay });
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke pending in invokes.ToArray())
            {
                if (Now < pending.due - TimeTolerance)
                {
                    continue;
                }
                invokes.Remove(pending);
                if (!pending.target.destroyed)
                {
                    Call(() => pending.method.Invoke(pending.target, null));
                }
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            GameObject owner = obj as GameObject ?? (obj as Component)?.go;
            if (owner != null && !owner.inScene)
            {
                Debug.LogError($"Destroying assets is not permitted: '{obj.name}' is a prefab template.");
                return;
            }
            destroyQueue.Add(obj);
        }

        private static void RunDestroys()
        {
            Object[] batch = destroyQueue.ToArray();
            destroyQueue.Clear();
            foreach (Object obj in batch)
            {
                DestroyNow(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                Transform t = go.transform;
                if (t.parentTransform is null)
                {
                    roots.Remove(go);
                }
                else
                {
                    t.parentTransform.children.Remove(t);
                    t.parentTransform = null;
                }
                MarkDestroyed(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed: destroy its GameObject.");
                return;
            }
            else if (obj is Component component)
            {
                component.go.components.Remove(component);
                component.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
            foreach (Coroutine c in coroutines)
            {
                if (!c.done && c.owner.destroyed)
                {
                    Finish(c);
                }
            }
            needsCompaction = true;
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
            }
            foreach (Transform child in go.transform.children)
            {
                MarkDestroyed(child.go);
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject asset)
            {
                // When the asset has a source file, the copy is read afresh from that file, so
                // changes made to the asset at run time are not carried over. Unity's Instantiate
                // copies the object's current state.
                ScriptableObject copy = asset.sourceFile != null ? AssetReader.Read(asset.sourceFile, asset.GetType()) : (ScriptableObject)asset.ShallowCopy();
                copy.name = asset.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? (original as Component)?.go;
            if (source == null)
            {
                throw new NotSupportedException("Instantiate of " + original.GetType().Name);
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (Object made in map.Values)
            {
                if (made is Component c && !(c is Transform))
                {
                    RemapReferences(c, map);
                }
            }
            roots.Add(root);
            AwakeTree(root);
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, true);
            go.active = source.active;
            RectTransform t = (RectTransform)go.transform;
            t.CopyFrom((RectTransform)source.transform);
            map[source] = go;
            map[source.transform] = t;
            if (!(parent is null))
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = (Component)c.ShallowCopy();
                copy.go = go;
                copy.OnCloned();
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                if (!child.go.destroyed)
                {
                    CopyTree(child.go, t, map);
                }
            }
            return go;
        }

        // Fields of Object type that point into the source tree now point to the matching clone objects.
        private static void RemapReferences(Component c, Dictionary<Object, Object> map)
        {
            Type type = c.GetType();
            if (!referenceFields.TryGetValue(type, out FieldInfo[] fields))
            {
                List<FieldInfo> list = new List<FieldInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(flags))
                    {
                        // Only fields whose declared type is an Object get remapped, so references
                        // held in arrays or lists still point into the source tree. Unity also
                        // remaps references inside serialized arrays and lists.
                        if (typeof(Object).IsAssignableFrom(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }
                referenceFields[type] = fields = list.ToArray();
            }
            foreach (FieldInfo f in fields)
            {
                if (f.GetValue(c) is Object value && map.TryGetValue(value, out Object replacement))
                {
                    f.SetValue(c, replacement);
                }
            }
        }

        // ---- scene queries ----

        internal static GameObject FindByName(string name)
        {
            foreach (GameObject root in roots)
            {
                // Names are compared whole, so a path such as "Parent/Child" finds nothing here.
                // Unity's GameObject.Find follows such paths.
                GameObject found = FindActive(root, go => go.name == name ? go : null);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal static T FindComponent<T>() where T : Object
        {
            foreach (GameObject root in roots)
            {
                T found = FindActive(root, go => go.GetComponent<T>());
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // Depth first over the active objects under go: the first non-null answer of test.
        private static T FindActive<T>(GameObject go, Func<GameObject, T> test) where T : class
        {
            if (!go.active)
            {
                return null;
            }
            T found = test(go);
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in go.transform.children)
            {
                found = FindActive(child.go, test);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
