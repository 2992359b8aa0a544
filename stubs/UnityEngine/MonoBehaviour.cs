// Stand-in for UnityEngine's MonoBehaviour and yield instructions (Unity cannot run here): coroutines and Invoke run on
// the engine's frame loop (EngineHost).
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal Action startMessage;
        internal Action updateMessage;
        internal Action lateUpdateMessage;

        // Runs the routine at once up to its first yield; null (with a warning) when the object is inactive.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (destroyed || !go.activeInHierarchy)
            {
                Debug.LogWarning($"Coroutine couldn't be started because the game object '{go.name}' is inactive!");
                return null;
            }
            return EngineHost.StartRoutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            EngineHost.StopRoutines(this);
        }

        // Calls the parameterless method of that name (any access level) after time seconds.
        public void Invoke(string methodName, float time)
        {
            EngineHost.AddInvoke(this, methodName, time);
        }

        internal override void OnCloned()
        {
            awoken = false;
            started = false;
            startMessage = null;
            updateMessage = null;
            lateUpdateMessage = null;
        }
    }

    public class YieldInstruction
    {
    }

    // A running routine: what it waits for and whether it ended (the engine's scheduler reads and writes these).
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal int resumeFrame;
        internal double resumeTime;
        internal AsyncOperation operation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // No physics step here: resumes the next frame, like `yield return null`.
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    // A scene load (SceneManager.LoadSceneAsync): done at the end of the first frame that allows its activation.
    public class AsyncOperation : YieldInstruction
    {
        internal readonly int sceneIndex;

        internal AsyncOperation(int sceneIndex)
        {
            this.sceneIndex = sceneIndex;
        }

        public bool allowSceneActivation { get; set; } = true;

        public bool isDone { get; internal set; }

        public float progress => isDone ? 1f : 0.9f;
    }
}
