// Stand-in for UnityEngine's Canvas, Camera, Animator, AudioSource and Material (Unity cannot run here): they only hold
// their state; nothing is drawn, animated or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }

        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }
    }

    public sealed class Camera : Behaviour
    {
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    // Records the last played state (shown by the tree print) and its parameters; there are no clips to run.
    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();
        private Dictionary<string, int> integers = new Dictionary<string, int>();
        private Dictionary<string, bool> booleans = new Dictionary<string, bool>();

        internal string state;

        // FNV-1a of the name; the engine remembers which name each id came from.
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            hashNames[(int)hash] = name;
            return (int)hash;
        }

        public void Play(string stateName) => state = stateName;

        public void SetInteger(string name, int value) => integers[name] = value;

        public void SetInteger(int id, int value) => integers[NameOf(id)] = value;

        public void SetBool(string name, bool value) => booleans[name] = value;

        public void SetBool(int id, bool value) => booleans[NameOf(id)] = value;

        public bool GetBool(string name) => booleans.TryGetValue(name, out bool value) && value;

        public bool GetBool(int id) => GetBool(NameOf(id));

        internal void ResetState()
        {
            state = null;
            integers.Clear();
            booleans.Clear();
        }

        // Advancing the animation by hand: no clips exist, so the state stays as recorded.
        public void Update(float deltaTime)
        {
        }

        internal override void OnCloned()
        {
            integers = new Dictionary<string, int>(integers);
            booleans = new Dictionary<string, bool>(booleans);
        }

        private static string NameOf(int id) => hashNames.TryGetValue(id, out string name) ? name : id.ToString();
    }

    // No sound device: keeps the clip and settings; playing lasts until Stop.
    public sealed class AudioSource : Behaviour
    {
        private bool playing;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool isPlaying => playing;

        public void Play() => playing = clip != null;

        public void Stop() => playing = false;

        // A one-shot is fire-and-forget: nothing to keep.
        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    // Shader parameters are kept; there is no shader to use them.
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        internal Material()
        {
        }

        public void SetFloat(string name, float value) => floats[name] = value;

        public void SetVector(string name, Vector4 value) => vectors[name] = value;
    }
}
