// Stand-in for Unity: the frame loop that the host (the example or the tests) drives, with
// simulated time, Start at an object's first frame, and coroutines.
using System.Collections;

namespace UnityEngine
{
    public static class FrameLoop
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<MonoBehaviour> toStart = new();
        internal static readonly List<Coroutine> coroutines = new();

        public static void Step(float deltaTime)
        {
            // Unity caps deltaTime at Time.maximumDeltaTime, but this stub takes the host's delta
            // as it is.
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            var starting = toStart.ToArray();
            toStart.Clear();
            foreach (var behaviour in starting.Where(b => b != null)) behaviour.Call("Start");
            foreach (var coroutine in coroutines.ToArray().Where(c => !c.finished && c.IsReady)) coroutine.Step();
            coroutines.RemoveAll(c => c.finished);
        }

        // Destroys every object, as Unity does when it unloads a scene.
        public static void UnloadScene()
        {
            foreach (var gameObject in objects.ToArray()) Object.Destroy(gameObject);
            toStart.Clear();
            coroutines.Clear();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation
    {
        readonly Task task;

        internal AsyncOperation(Task task)
        {
            this.task = task;
        }

        public bool isDone => task.IsCompleted;
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool finished;
        object waitingOn;
        float resumeAt;
        int resumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>
        /// A yielded IEnumerator only waits one frame here, while Unity runs it as a nested
        /// coroutine and resumes when it ends.
        /// </summary>
        internal bool IsReady => waitingOn switch
        {
            Coroutine inner => inner.finished,
            AsyncOperation operation => operation.isDone,
            WaitForSeconds => Time.time >= resumeAt,
            _ => Time.frameCount >= resumeFrame,
        };

        internal void Step()
        {
            try
            {
                if (!routine.MoveNext())
                {
                    finished = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                finished = true;
                return;
            }
            waitingOn = routine.Current;
            resumeFrame = Time.frameCount + 1;
            if (waitingOn is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
        }
    }
}
