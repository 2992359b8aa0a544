// Stand-in for UnityEngine's Object, Component and Behaviour (Unity cannot run here): names, fake null, Instantiate/Destroy.
using System;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        // Unity's "fake null": a destroyed object is false and equals null.
        public static implicit operator bool(Object exists) => !(exists is null) && !exists.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a, bLive = b;
            return aLive && bLive ? ReferenceEquals(a, b) : aLive == bLive;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => $"{name} ({GetType().FullName})";

        // GameObject: a deep clone of its tree as a new scene root; Component: the clone of its object's tree, that
        // component of it; ScriptableObject: a fresh copy.
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)EngineHost.Clone(original);
        }

        // Deferred to the end of the frame, as Unity.
        public static void Destroy(Object obj)
        {
            EngineHost.QueueDestroy(obj);
        }

        // The first such component on an active object of the scene, depth first.
        public static T FindObjectOfType<T>() where T : Object
        {
            return EngineHost.FindComponent<T>();
        }

        internal Object ShallowCopy() => (Object)MemberwiseClone();
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        public override string name
        {
            get => go.name;
            set => go.name = value;
        }

        public T GetComponent<T>() => go.GetComponent<T>();

        // Resets the engine's bookkeeping of a MemberwiseClone made by Instantiate (overrides also copy owned state).
        internal virtual void OnCloned()
        {
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;

        internal bool IsActiveAndEnabled => enabled && !destroyed && go.activeInHierarchy;
    }
}
