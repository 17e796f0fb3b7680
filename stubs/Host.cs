// Stand-in for Unity's player loop, and the part that the host (the example and the tests) drives:
// scenes and prefabs that it registers, frames in game time, and what it reports (keys, GUI clicks,
// messages such as touches, hits and trigger entries, remote settings).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static List<GameObject> world = new List<GameObject>();
        internal static List<Object> destroys = new List<Object>();
        internal static Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        internal static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static List<(MonoBehaviour script, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static List<(MonoBehaviour script, IEnumerator routine, float time)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static Scene active;
        internal static int? pendingScene;
        internal static HashSet<string> keys = new HashSet<string>();
        static HashSet<string> nextKeys = new HashSet<string>();
        internal static string click;
        static string nextClick;
        internal static List<string> labels = new List<string>();
        // Scripts waiting for Awake while a scene or a copy is built; null: Awake runs at once.
        static List<MonoBehaviour> awakes;
        static bool buildingPrefab;
        internal static bool quit;
        public static Action<int> Loaded;

        /// <summary>Starts a fresh world whose data (save file, prefs) lives in dataPath.</summary>
        public static void Start(string dataPath, string identifier)
        {
            foreach (GameObject g in world.ToList())
            {
                Kill(g);
            }
            destroys.Clear();
            invokes.Clear();
            routines.Clear();
            scenes.Clear();
            prefabs.Clear();
            pendingScene = null;
            quit = false;
            Loaded = null;
            Time.time = 0;
            Application.targetFrameRate = -1;
            RenderSettings.skybox = null;
            RemoteSettings.Reset();
            Application.persistentDataPath = dataPath;
            Application.identifier = identifier;
            Directory.CreateDirectory(dataPath);
            PlayerPrefs.Read();
        }

        public static void Scene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);

        /// <summary>Registers a prefab for Resources.Load: its objects are outside the scene and not awake.</summary>
        public static void Prefab(string path, Func<GameObject> build)
        {
            buildingPrefab = true;
            prefabs[path] = build();
            buildingPrefab = false;
        }

        public static void Key(string key) => nextKeys.Add(key);
        public static void Gui(string label) => nextClick = label;
        public static void Remote(string key, float value) => RemoteSettings.Hand(key, value);

        /// <summary>Calls method on the scripts of the object (and of its active children).</summary>
        public static void Send(GameObject target, string method, object arg, bool children = false)
        {
            foreach (MonoBehaviour script in target.components.OfType<MonoBehaviour>().ToList())
            {
                Call(script, method, arg);
            }
            foreach (Transform child in children ? target.transform.children.Where(c => c.gameObject.activeSelf).ToList() : new List<Transform>())
            {
                Send(child.gameObject, method, arg, true);
            }
        }

        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 0.0001f && !quit)
            {
                Frame();
            }
        }

        /// <summary>One frame; what the host reports in it reaches the scripts after Start.</summary>
        public static void Frame(Action report = null)
        {
            // Game time advances by a fixed Time.deltaTime per frame, 1/60 s unless
            // targetFrameRate is set, not by elapsed real time as in Unity.
            Time.time += Time.deltaTime;
            keys = nextKeys;
            nextKeys = new HashSet<string>();
            click = nextClick;
            nextClick = null;
            labels.Clear();
            foreach (MonoBehaviour script in Scripts().Where(s => !s.started))
            {
                script.started = true;
                Call(script, "Start", null);
            }
            report?.Invoke();
            // FixedUpdate runs exactly once per frame here. Unity runs it zero or more times a
            // frame on its own fixed step.
            SendAll("FixedUpdate");
            SendAll("Update");
            foreach (var invoke in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(invoke);
                if (invoke.script != null)
                {
                    Call(invoke.script, invoke.method, null);
                }
            }
            // A coroutine started during Start or Update that yields anything but WaitForSeconds
            // is due at the current time. It therefore resumes in this same pass, where Unity
            // would resume it in the next frame.
            foreach (var routine in routines.Where(r => r.time <= Time.time).ToList())
            {
                routines.Remove(routine);
                Step(routine.script, routine.routine);
            }
            SendAll("LateUpdate");
            SendAll("OnGUI");

            // Destroys, then a scene load, whose Awakes may destroy or load again.
            while (destroys.Count > 0 || pendingScene != null)
            {
                List<Object> dead = destroys;
                destroys = new List<Object>();
                dead.ForEach(Kill);
                if (pendingScene is int index)
                {
                    pendingScene = null;
                    world.Where(g => g.transform.parent == null && !g.kept).ToList().ForEach(Kill);
                    Build(index);
                }
            }
        }

        static void Build(int index)
        {
            active = new Scene { buildIndex = index, name = scenes[index].name };
            awakes = new List<MonoBehaviour>();
            scenes[index].build();
            Awaken();
            Loaded?.Invoke(index);
        }

        static void Awaken()
        {
            List<MonoBehaviour> list = awakes;
            awakes = null;
            foreach (MonoBehaviour script in list.Where(s => !s.destroyed))
            {
                Call(script, "Awake", null);
            }
        }

        static IEnumerable<MonoBehaviour> Scripts()
        {
            return world.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList())
                .Where(s => !s.destroyed && s.gameObject.activeInHierarchy);
        }

        static void SendAll(string method)
        {
            foreach (MonoBehaviour script in Scripts().Where(s => s.started))
            {
                Call(script, method, null);
            }
        }

        // Runs a coroutine to its next yield, and schedules the rest: after a WaitForSeconds, or next
        // frame (a WWW is done once made).
        internal static void Step(MonoBehaviour script, IEnumerator routine)
        {
            if (script != null && routine.MoveNext())
            {
                routines.Add((script, routine, Time.time + (routine.Current is WaitForSeconds w ? w.seconds : 0)));
            }
        }

        /// <summary>Calls a method by name, public or not; one without parameters gets no argument.</summary>
        internal static object Call(Component script, string method, object arg)
        {
            if (!methods.TryGetValue((script.GetType(), method), out MethodInfo info))
            {
                info = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                methods[(script.GetType(), method)] = info;
            }
            try
            {
                return info?.Invoke(script, info.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                // As in the engine, a script's exception is logged and the frame goes on.
                Console.Error.WriteLine(e.InnerException);
                return null;
            }
        }

        internal static void Register(GameObject g)
        {
            if (!buildingPrefab)
            {
                world.Add(g);
            }
        }

        internal static Component Add(GameObject g, Component component)
        {
            component.gameObject = g;
            // Serialised lists, arrays and strings start empty, not null.
            foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type t = f.FieldType;
                if (f.GetValue(component) == null && (t == typeof(string) || t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    f.SetValue(component, t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t));
                }
            }
            g.components.Add(component);
            if (component is MonoBehaviour script)
            {
                Wake(script);
            }
            return component;
        }

        static void Wake(MonoBehaviour script)
        {
            if (buildingPrefab)
            {
                return;
            }
            if (awakes != null)
            {
                awakes.Add(script);
            }
            else
            {
                Call(script, "Awake", null);
            }
        }

        /// <summary>Instantiate: a deep copy named "X(Clone)" in the scene, references inside it pointing into the copy.</summary>
        internal static GameObject Copy(GameObject original)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<MonoBehaviour> outer = awakes;
            awakes = new List<MonoBehaviour>();
            GameObject copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (Component c in map.Values.OfType<Component>())
            {
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped))
                        {
                            f.SetValue(c, mapped);
                        }
                    }
                }
            }
            List<MonoBehaviour> copied = awakes;
            awakes = outer;
            copied.ForEach(Wake);
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var g = new GameObject(original.name) { tag = original.tag, activeSelf = original.activeSelf };
            map[original] = g;
            map[original.transform] = g.transform;
            g.transform.position = original.transform.position;
            g.transform.localScale = original.transform.localScale;
            g.transform.euler = original.transform.euler;
            foreach (Component c in original.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)c.Clone();
                clone.gameObject = g;
                g.components.Add(clone);
                map[c] = clone;
                if (clone is MonoBehaviour script)
                {
                    script.started = false;
                    awakes.Add(script);
                }
            }
            foreach (Transform child in original.transform.children)
            {
                CopyTree(child.gameObject, map).transform.parent = g.transform;
            }
            return g;
        }

        internal static void Kill(Object o)
        {
            if (o is GameObject g)
            {
                g.transform.children.ToList().ForEach(c => Kill(c.gameObject));
                g.transform.parent = null;
                world.Remove(g);
                g.components.ForEach(c => c.destroyed = true);
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        internal static GameObject Find(string path)
        {
            string[] parts = path.Split('/');
            if (parts.Length == 1)
            {
                return world.FirstOrDefault(g => g.name == path && g.activeInHierarchy);
            }
            GameObject found = world.FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeSelf);
            foreach (string part in parts.Skip(1))
            {
                found = found?.transform.children.Select(c => c.gameObject).FirstOrDefault(g => g.name == part && g.activeSelf);
            }
            return found;
        }
    }
}
