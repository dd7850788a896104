// Stand-in for Unity's engine core (objects, components, behaviours, coroutines, scenes and the
// frame loop), written for OpenWorldExplorer because Unity can't run here. It renders nothing;
// Runner plays the player's frame loop for the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Destroys at once here; Unity defers the destruction until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Only game objects are destroyed here: the scripts destroy nothing else.
            GameObject gameObject = (GameObject)obj;
            gameObject.transform.SetParent(null, false);
            Runner.objects.Remove(gameObject);
            foreach (Component component in gameObject.components)
            {
                component.isDestroyed = true;
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string _name)
        {
            name = _name;
            Runner.objects.Add(this);
            // Every object gets a RectTransform here; Unity gives a plain Transform unless the
            // object is UI.
            transform = AddComponent<RectTransform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            // Unity calls Awake as a component is added; this stub never calls Awake, and Runner
            // only calls Start and Update.
            if (component is MonoBehaviour)
            {
                Runner.behaviours.Add(component as MonoBehaviour);
            }
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return component as T;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal bool isDestroyed;

        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parent;

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// worldPositionStays is ignored here and no position changes, unlike Unity, which keeps
        /// the world position when it is true.
        /// </summary>
        public void SetParent(Transform _parent, bool worldPositionStays)
        {
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            parent = _parent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
        }
    }

    /// <summary>
    /// Every object's transform; a destroyed child leaves its parent's list.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        internal bool isStarted;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            coroutine.Step();
            if (!coroutine.isDone)
            {
                Runner.coroutines.Add(coroutine);
            }
            return coroutine;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float _seconds)
        {
            seconds = _seconds;
        }
    }

    /// <summary>
    /// A yielded IEnumerator runs nested at once; a yielded Coroutine or AsyncOperation is waited
    /// for; WaitForSeconds waits in frame time; anything else waits one frame.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal bool isDone;
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private object waitFor;
        private float resumeTime;

        internal Coroutine(MonoBehaviour _owner, IEnumerator routine)
        {
            owner = _owner;
            routines.Push(routine);
        }

        internal void Step()
        {
            if ((waitFor is Coroutine && !((Coroutine)waitFor).isDone) ||
                (waitFor is AsyncOperation && !((AsyncOperation)waitFor).isDone) ||
                Time.time < resumeTime)
            {
                return;
            }
            while (!isDone && !owner.isDestroyed)
            {
                IEnumerator routine = routines.Peek();
                if (!routine.MoveNext())
                {
                    routines.Pop();
                    isDone = routines.Count == 0;
                    continue;
                }
                waitFor = routine.Current;
                if (waitFor is IEnumerator)
                {
                    routines.Push((IEnumerator)waitFor);
                }
                else if (waitFor is WaitForSeconds)
                {
                    resumeTime = Time.time + ((WaitForSeconds)waitFor).seconds;
                    return;
                }
                else if (!(waitFor is Coroutine && ((Coroutine)waitFor).isDone) &&
                         !(waitFor is AsyncOperation && ((AsyncOperation)waitFor).isDone))
                {
                    return;
                }
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        public float progress
        {
            // Only 0 or 1 here; Unity reports partial progress while loading.
            get { return isDone ? 1.0f : 0.0f; }
        }

        internal AsyncOperation(bool _isDone)
        {
            isDone = _isDone;
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            // A fixed sixtieth of a second here; Unity measures how long each frame took.
            get { return 1.0f / 60.0f; }
        }

        public static float time { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// There is no player window to close here: the code kills the process right after.
        /// </summary>
        public static void Quit()
        {
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// The host's side of the player: each frame runs a pending scene load, Start once on new
    /// behaviours, Update on all, then steps the coroutines.
    /// </summary>
    public static class Runner
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static Action pendingScene;
        internal static AsyncOperation pendingOperation;

        public static bool isIdle
        {
            get { return coroutines.Count == 0 && pendingScene == null; }
        }

        public static void RunFrame()
        {
            Time.time += Time.deltaTime;
            if (pendingScene != null)
            {
                Action setUp = pendingScene;
                pendingScene = null;
                LoadScene(setUp);
                pendingOperation.isDone = true;
            }
            behaviours.RemoveAll(behaviour => behaviour.isDestroyed);
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.isStarted && !behaviour.isDestroyed)
                {
                    behaviour.isStarted = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.isStarted && !behaviour.isDestroyed)
                {
                    Call(behaviour, "Update");
                }
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                coroutine.Step();
            }
            coroutines.RemoveAll(coroutine => coroutine.isDone || coroutine.owner.isDestroyed);
        }

        /// <summary>
        /// Runs frames until no coroutine runs and no scene waits to load.
        /// </summary>
        public static void RunUntilIdle(int maxFrames = 10000)
        {
            int frames = 0;
            do
            {
                RunFrame();
                frames++;
            }
            while (!isIdle && frames < maxFrames);
        }

        internal static void LoadScene(Action setUp)
        {
            foreach (GameObject gameObject in objects.ToArray())
            {
                Object.Destroy(gameObject);
            }
            setUp();
        }

        private static void Call(MonoBehaviour behaviour, string methodName)
        {
            MethodInfo method = behaviour.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(behaviour, null);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// The host registers one set-up per build index; a load destroys the current scene's objects
    /// and runs that set-up, at once or, for the async load, on the next frame.
    /// </summary>
    public static class SceneManager
    {
        private static readonly Dictionary<int, Action> setUps = new Dictionary<int, Action>();

        public static void AddScene(int buildIndex, Action setUp)
        {
            setUps[buildIndex] = setUp;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            // Loads at once here; Unity's LoadScene finishes loading on the next frame.
            Runner.LoadScene(setUps[sceneBuildIndex]);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            Runner.pendingScene = setUps[sceneBuildIndex];
            Runner.pendingOperation = new AsyncOperation(false);
            return Runner.pendingOperation;
        }
    }
}
