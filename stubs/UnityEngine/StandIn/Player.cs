// Stand-in for UnityEngine (Unity engine): the player loop, driven by the start program and the tests (not a Unity name).
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class Player
    {
        static float fixedAccumulator;
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();

        // Runs one frame of the given length: Start for behaviours that have not started, FixedUpdate (as many
        // fixed steps as the frame's scaled time holds), Update, coroutines, LateUpdate,
        // OnPostRender on camera objects, coroutines waiting for the end of the frame, then the destroys.
        public static void RunFrame(float deltaTime)
        {
            Input.NextFrame();
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.smoothDeltaTime = Time.deltaTime;
            Time.time += Time.deltaTime;
            Lifecycle.DestroyPending();

            foreach (MonoBehaviour mb in Scene.Behaviours())
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled && Scene.InScene(mb.owner))
                {
                    mb.started = true;
                    Lifecycle.Invoke(mb, "Start");
                }

            fixedAccumulator += Time.deltaTime;
            float realDelta = Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Physics2D.Step(Time.fixedDeltaTime);
                Each("FixedUpdate");
                Time.deltaTime = realDelta;
            }

            Each("Update");
            Coroutines.Resume(false);
            Each("LateUpdate");
            foreach (MonoBehaviour mb in Scene.Behaviours())
                if (mb.started && mb.isActiveAndEnabled && mb.owner.GetComponent(typeof(Camera)) is Camera c && c.enabled)
                {
                    Camera.current = c;
                    Lifecycle.Invoke(mb, "OnPostRender");
                    Camera.current = null;
                }
            Coroutines.Resume(true);
            Lifecycle.DestroyPending();
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in Scene.Behaviours())
                if (mb.started && mb.isActiveAndEnabled) Lifecycle.Invoke(mb, message);
        }

        // Runs frames of deltaTime until Application.Quit() or maxFrames frames (none when maxFrames is negative);
        // returns the number of frames run.
        public static int Run(int maxFrames, float deltaTime)
        {
            int frames = 0;
            while (!Application.quitRequested && (maxFrames < 0 || frames < maxFrames))
            {
                RunFrame(deltaTime);
                frames++;
            }
            return frames;
        }

        // Destroys every object (OnDisable/OnDestroy as usual) and forgets coroutines, registered resources,
        // placeholders and physics contacts; Time, Input and the quit flag start over, and
        // persistentDataPath and PlayerPrefs are read again (from UNITY_PERSISTENT_DATA_PATH) on next use.
        public static void Reset()
        {
            foreach (GameObject go in Scene.objects.ToArray())
                if (go.transformComponent.parentTransform == null) Lifecycle.DestroyNow(go);
            foreach (GameObject go in Scene.objects.ToArray()) Lifecycle.DestroyNow(go);
            Scene.objects.Clear();
            Scene.behaviours.Clear();
            Lifecycle.pending.Clear();
            Lifecycle.delayed.Clear();
            Coroutines.Clear();
            resources.Clear();
            Resources.Clear();
            Physics2D.Reset();
            fixedAccumulator = 0f;
            Time.Reset();
            Input.Reset();
            Application.quitRequested = false;
            Application.ResetPaths();
            PlayerPrefs.Forget();
        }

        // What Resources.Load(path) returns for anything that is not art.
        public static void RegisterResource(string path, Object asset) { resources[path] = asset; }

        // A GameObject held by the program like a prefab: not in the scene, so it gets no messages and no Find
        // finds it; Instantiate makes live copies of it. Its children are made with NewPrefab too, or SetParent'ed
        // to it before any component is added.
        public static GameObject NewPrefab(string name) { return new GameObject(name, true, null); }

        // Input for the next frame: keys (KeyCode.Mouse0 and on for the mouse buttons) stay as set until set again.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) Input.pendingKeys.Add(key); else Input.pendingKeys.Remove(key);
        }
        public static void SetMousePosition(Vector3 position) { Input.pendingMousePosition = position; }
        // The wheel's movement during the next frame only.
        public static void SetMouseScroll(Vector2 delta) { Input.pendingScroll = delta; }
    }
}
