// Stand-in for UnityEngine's GameObject (Unity cannot run here): components, activation and scene membership.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        internal bool active = true;
        private readonly Transform trans;

        // A new active root object of the scene.
        public GameObject(string name) : this(name, true)
        {
            EngineHost.roots.Add(this);
        }

        // inScene false: a prefab template (no lifecycle, never found, never destroyed by a scene load).
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            // Every object gets a RectTransform here. Unity gives a new GameObject a plain
            // Transform and swaps in a RectTransform only when one is added.
            trans = new RectTransform();
            trans.go = this;
            components.Add(trans);
        }

        public Transform transform => trans;

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                if (!inScene || destroyed)
                {
                    return false;
                }
                for (Transform t = trans; !(t is null); t = t.parentTransform)
                {
                    if (!t.go.active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            active = value;
            EngineHost.HierarchyActiveChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Awake runs at once when the object is active in the scene, else when it first becomes so.
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return trans;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy)
            {
                EngineHost.Awake(mb);
            }
            return c;
        }

        // The first component assignable to T (interfaces too), or null.
        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found && !c.destroyed)
                {
                    return found;
                }
            }
            return default;
        }

        // The first active object of the scene with that name, at any depth.
        public static GameObject Find(string name)
        {
            return EngineHost.FindByName(name);
        }
    }
}
