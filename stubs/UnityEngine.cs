// Stand-in for the Unity engine: only the members that the game's scripts call, each doing what they
// rely on. The world, the frames and what the host reports are in Host.cs; nothing is rendered.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as the scripts' null checks expect.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        /// <summary>
        /// Only a GameObject can be copied here; the cast rejects anything else with an
        /// InvalidCastException. Unity's Instantiate also copies a component or an asset.
        /// </summary>
        public static Object Instantiate(Object original) => Host.Copy((GameObject)original);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static void Destroy(Object o) => Host.destroys.Add(o);
        /// <summary>
        /// Unity also accepts a component and keeps its object; here the cast throws for anything
        /// but a GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) => ((GameObject)o).kept = true;
        internal Object Clone() => (Object)MemberwiseClone();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        internal bool activeSelf = true, kept;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.Register(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes; unlike Unity, no OnEnable or OnDisable is called.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component, new() => (T)Host.Add(this, new T());
        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : Component
        {
            return GetComponent<T>() ?? transform.children.Where(c => c.gameObject.activeSelf)
                .Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        public static GameObject Find(string path) => Host.Find(path);
        /// <summary>
        /// An undefined tag gives null in this stub, while Unity throws for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Host.world.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
        /// <summary>
        /// The options argument is ignored. With RequireReceiver, Unity reports an error when no
        /// script has the method; here nothing happens.
        /// </summary>
        public void BroadcastMessage(string method, object arg, SendMessageOptions options) => Host.Send(gameObject, method, arg, true);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public void Invoke(string method, float delay) => Host.invokes.Add((this, method, Time.time + delay));
        public void StartCoroutine(IEnumerator routine) => Host.Step(this, routine);
        public void StartCoroutine(string method) => StartCoroutine((IEnumerator)Host.Call(this, method, null));
    }

    public class Transform : Component
    {
        public Vector3 position, localScale = Vector3.one;
        internal Vector3 euler;
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Quaternion localRotation { get => new Quaternion { euler = euler }; set => euler = value.euler; }
        public Vector3 eulerAngles { get => euler; set => euler = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z)); }
        public void Rotate(float x, float y, float z) => eulerAngles = euler + new Vector3(x, y, z);
        static float Wrap(float angle) => (angle % 360 + 360) % 360;

        // Setting the parent moves the object to the end of the new parent's children.
        public Transform parent
        {
            get => parentTransform;
            set { parentTransform?.children.Remove(this); parentTransform = value; value?.children.Add(this); }
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
    }

    public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }

    // Holds Euler angles: nothing here needs rotation maths.
    public struct Quaternion { internal Vector3 euler; }

    public struct Rect { public float x, y, width, height; public Rect(float x, float y, float w, float h) { this.x = x; this.y = y; width = w; height = h; } }

    public struct Color
    {
        string colorName;
        public static Color white => new Color { colorName = "white" };
        public static Color black => new Color { colorName = "black" };
        public override string ToString() => colorName;
    }

    public enum LightShadows { None, Hard, Soft }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum TextureFormat { ARGB32 }
    public enum SystemLanguage { English, Russian, Unknown }

    // Art is missing: a material or a clip is only its name.
    public class Material : Object { public Material(string name) { this.name = name; } }
    public class AudioClip : Object { public AudioClip(string name) { this.name = name; } }
    public class Renderer : Component { public Material material; }
    public class Light : Component { public LightShadows shadows; }
    public class TextMesh : Component { public string text; public Color color = Color.white; }
    public class Rigidbody : Component { public Vector3 velocity, angularVelocity; }
    public class Collider : Component { public bool isTrigger; }
    public class BoxCollider : Collider { }
    public class Collision { public GameObject gameObject; }

    public class AudioSource : Component
    {
        public float volume = 1;
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        internal AudioClip lastShot;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// Nothing plays: the clip is only kept as lastShot for the screen dump, where Unity would
        /// play it on the source.
        /// </summary>
        public void PlayOneShot(AudioClip shot) => lastShot = shot;
    }

    public class Texture2D : Object
    {
        public int width, height;
        internal byte[] bytes;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture };
    }

    public class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

    public static class Application
    {
        public static string persistentDataPath, identifier;
        public static int targetFrameRate = -1;

        // The machine's language setting is LANG.
        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                return lang.StartsWith("ru") ? SystemLanguage.Russian : lang.StartsWith("en") ? SystemLanguage.English : SystemLanguage.Unknown;
            }
        }

        public static void OpenURL(string url) => Console.WriteLine("[OpenURL] " + url);
        public static void Quit() => Host.quit = true;
    }

    /// <summary>
    /// A path that was never registered throws KeyNotFoundException here, where Unity returns null.
    /// </summary>
    public static class Resources { public static Object Load(string path) => Host.prefabs[path]; }
    public static class RenderSettings { public static Material skybox; }
    public static class Input { public static bool GetKeyDown(string key) => Host.keys.Contains(key); }
    public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

    public static class Time
    {
        /// <summary>
        /// timeScale is stored but never read, so setting it to 0 does not stop game time as it
        /// does in Unity.
        /// </summary>
        public static float time, timeScale = 1;
        /// <summary>
        /// Fixed for every frame, unlike Unity, which measures each frame's duration.
        /// </summary>
        public static float deltaTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
    }

    public static class Mathf
    {
        public static float Ceil(float f) => MathF.Ceiling(f);

        // A critically damped spring that does not overshoot the target.
        public static float SmoothDamp(float current, float target, ref float velocity, float smoothTime)
        {
            float omega = 2f / Math.Max(0.0001f, smoothTime), x = omega * Time.deltaTime;
            float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = current - target, temp = (velocity + omega * change) * Time.deltaTime;
            velocity = (velocity - omega * temp) * decay;
            float result = target + (change + temp) * decay;
            if (target > current == result > target)
            {
                velocity = 0;
                return target;
            }
            return result;
        }
    }

    // Buttons and labels drawn in this frame's OnGUI are listed for the screen.
    public static class GUI
    {
        public static bool Button(Rect rect, string text) { Host.labels.Add("[" + text + "]"); return Host.click == text; }
        public static void Label(Rect rect, string text) => Host.labels.Add(text);
    }

    // Kept in a file under persistentDataPath, written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs = new Dictionary<string, string>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.txt");

        internal static void Read()
        {
            prefs = File.Exists(FilePath) ? File.ReadAllLines(FilePath).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1])
                : new Dictionary<string, string>();
        }

        public static int GetInt(string key, int value = 0) => prefs.TryGetValue(key, out string v) ? int.Parse(v) : value;
        public static string GetString(string key, string value = "") => prefs.TryGetValue(key, out string v) ? v : value;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        /// <summary>
        /// Every set rewrites the file at once, whereas Unity writes prefs on Save or on quit.
        /// </summary>
        public static void SetString(string key, string value) { prefs[key] = value; Save(); }
        public static void DeleteAll() { prefs.Clear(); Save(); }
        public static void Save() => File.WriteAllLines(FilePath, prefs.Select(p => p.Key + "\t" + p.Value));
    }

    // Replaces Unity's remote-settings service: it holds what the host hands it.
    public static class RemoteSettings
    {
        public static event Action<bool, bool, int> Completed;
        static Dictionary<string, float> values = new Dictionary<string, float>();
        public static float GetFloat(string key, float value) => values.TryGetValue(key, out float v) ? v : value;

        internal static void Hand(string key, float value)
        {
            values[key] = value;
            Completed?.Invoke(true, true, 200);
        }

        internal static void Reset()
        {
            values.Clear();
            Completed = null;
        }
    }

    public class WWWForm
    {
        internal Dictionary<string, string> fields = new Dictionary<string, string>();
        public void AddField(string name, string value) => fields[name] = value;
    }

    // A real HTTP request (POST with a form, else GET), done in the constructor. HttpClient takes its
    // proxy from the http_proxy variable.
    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        public string text = "", error;
        byte[] bytes = new byte[0];

        public WWW(string url, WWWForm form = null)
        {
            try
            {
                // Unlike Unity's WWW, which downloads in the background, the caller blocks here
                // until the response arrives or the ten-second timeout passes.
                HttpResponseMessage response = (form == null ? client.GetAsync(url) : client.PostAsync(url, new FormUrlEncodedContent(form.fields))).Result;
                bytes = response.Content.ReadAsByteArrayAsync().Result;
                text = System.Text.Encoding.UTF8.GetString(bytes);
                if (!response.IsSuccessStatusCode)
                {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            texture.bytes = bytes;
            // A PNG gives its size in the header chunk right after the signature.
            if (bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
            {
                texture.width = BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16));
                texture.height = BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20));
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component { public string text; }
    public class Image : Component { public Sprite sprite; }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public int buildIndex; public string name; }

    public static class SceneManager
    {
        public static void LoadScene(int buildIndex) => Host.pendingScene = buildIndex;
        /// <summary>
        /// An unknown scene name makes First throw InvalidOperationException, where Unity logs an
        /// error instead.
        /// </summary>
        public static void LoadScene(string name) => LoadScene(Host.scenes.First(s => s.Value.name == name).Key);
        public static Scene GetActiveScene() => Host.active;
    }
}
