// Stand-in for the Unity engine: not Unity, only a plain engine loop (scenes, frames, coroutines, triggers, PlayerPrefs)
// and the members that the game's scripts and the example call, so that they run outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static List<GameObject> Objects = new List<GameObject>();
        internal static string pending;
        static double clock;
        static List<Routine> routines = new List<Routine>();

        class Routine
        {
            public MonoBehaviour owner;
            public string name;
            public IEnumerator e;
            public double until;
            public int frame;
            public bool done;
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / 0.02f); i > 0; i--)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            Time.frameCount++;
            StartAll();
            foreach (var b in Live())
            {
                Call(b, "Update");
            }
            var boxes = Object.FindObjectsOfType(typeof(BoxCollider)).Cast<BoxCollider>().Where(c => c.enabled).ToList();
            foreach (var b in Live())
            {
                var me = b.GetComponent<BoxCollider>();
                var now = boxes.Where(c => me != null && me.enabled && c != me && Overlap(me, c)).ToList();
                foreach (var c in now)
                {
                    Call(b, b.contacts.Contains(c) ? "OnTriggerStay" : "OnTriggerEnter", c);
                }
                foreach (var c in b.contacts.Except(now))
                {
                    Call(b, "OnTriggerExit", c);
                }
                b.contacts = now;
            }
            clock += 0.02 * Time.timeScale;
            foreach (var r in routines.ToList())
            {
                if (!r.done && r.frame != Time.frameCount && clock >= r.until - 1e-9 && r.owner.gameObject.activeInHierarchy)
                {
                    Step(r);
                }
            }
            routines.RemoveAll(r => r.done || !r.owner.gameObject.activeInHierarchy);
            while (pending != null)
            {
                Load();
            }
        }

        static void Load()
        {
            var name = pending;
            pending = null;
            foreach (var o in Objects)
            {
                o.destroyed = true;
            }
            Objects.Clear();
            routines.Clear();
            RenderSettings.skybox = null;
            RenderSettings.ambientIntensity = 1f;
            Scenes[name]();
            foreach (var b in Live())
            {
                // Awake runs only here, for components present once a scene is built; components
                // added later get Start but no Awake, while Unity calls Awake as soon as a
                // component is added.
                Call(b, "Awake");
            }
            StartAll();
        }

        static void StartAll()
        {
            foreach (var b in Live().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
        }

        static List<MonoBehaviour> Live()
        {
            return Object.FindObjectsOfType(typeof(MonoBehaviour)).Cast<MonoBehaviour>().Where(b => b.enabled).ToList();
        }

        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            Vector3 d = a.transform.position - b.transform.position, s = a.size + b.size;
            // Boxes are tested axis-aligned on size alone, ignoring rotation, scale, center,
            // isTrigger and Rigidbody, all of which Unity's trigger messages depend on.
            return Math.Abs(d.x) * 2 < s.x && Math.Abs(d.y) * 2 < s.y && Math.Abs(d.z) * 2 < s.z;
        }

        internal static object Call(object target, string method, params object[] args)
        {
            var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
        }

        internal static void Begin(MonoBehaviour owner, string name, IEnumerator e)
        {
            var r = new Routine { owner = owner, name = name, e = e };
            routines.Add(r);
            Step(r);
        }

        internal static void Stop(MonoBehaviour owner, string name)
        {
            routines.Where(r => r.owner == owner && r.name == name).ToList().ForEach(r => r.done = true);
        }

        static void Step(Routine r)
        {
            r.frame = Time.frameCount;
            if (r.e.MoveNext())
            {
                r.until = clock + ((r.e.Current as WaitForSeconds)?.seconds ?? 0);
            }
            else
            {
                r.done = true;
            }
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static void Destroy(Object o)
        {
            // Marks and removes the object at once, whereas Unity's Destroy takes effect only
            // after the current Update loop.
            o.destroyed = true;
            if (o is GameObject g)
            {
                Engine.Objects.Remove(g);
            }
            if (o is Component c)
            {
                c.gameObject.components.Remove(c);
            }
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).Where(type.IsInstanceOfType).ToArray();
            var typed = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            foreach (var t in components.Prepend(typeof(Transform)))
            {
                AddComponent(t);
            }
            Engine.Objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only flips the flag; no OnEnable or OnDisable is sent, unlike Unity.
            activeSelf = value;
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            if (c is Transform t)
            {
                components.Remove(transform);
                transform = t;
            }
            components.Add(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            // Searches inactive children too, while Unity's default GetComponentInChildren skips
            // them.
            return GetComponent<T>() ?? Engine.Objects.Where(o => o.transform.parent == transform).Select(o => o.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag gives an empty array here, unlike Unity, which throws.
            return Engine.Objects.Where(o => o.activeInHierarchy && o.tag == tag).ToArray();
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public override string ToString()
        {
            return name + (destroyed ? " destroyed" : activeSelf ? " on" : " off") + string.Concat(components.Skip(1).Select(c => ", " + c.GetType().Name + " " + c.State()));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return gameObject.GetComponentInChildren<T>();
        }

        protected internal virtual string State()
        {
            return "";
        }

        public override string ToString()
        {
            return gameObject.name + " " + (destroyed || gameObject.destroyed ? "destroyed" : State());
        }
    }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion rotation;

        public Vector3 position
        {
            // A child's position is the parent's position plus localPosition, ignoring the
            // parent's rotation and scale, which Unity applies.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        protected internal override string State()
        {
            return "at " + position;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition;

        protected internal override string State()
        {
            return $"anchors {anchorMin}-{anchorMax}, pivot {pivot}, at {anchoredPosition}";
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        protected internal override string State()
        {
            return enabled ? "enabled" : "disabled";
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal List<BoxCollider> contacts = new List<BoxCollider>();

        public void StartCoroutine(string methodName)
        {
            if (Engine.Call(this, methodName) is IEnumerator e)
            {
                Engine.Begin(this, methodName, e);
            }
        }

        public void StopCoroutine(string methodName)
        {
            Engine.Stop(this, methodName);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.Begin(this, null, Later(methodName, time));
        }

        IEnumerator Later(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Engine.Call(this, methodName);
        }
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class HideInInspector : Attribute
    {
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return $"({x}, {y})";
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            var d = target - current;
            var length = (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
            return length <= maxDistanceDelta ? target : current + d * (maxDistanceDelta / length);
        }

        public override string ToString()
        {
            return $"({x}, {y}, {z})";
        }
    }

    /// <summary>
    /// This struct is empty, so rotation holds no data, unlike Unity's x, y, z, w quaternion.
    /// </summary>
    public struct Quaternion
    {
    }

    public static class Mathf
    {
        public static float Clamp01(float value)
        {
            return Math.Clamp(value, 0f, 1f);
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static int frameCount;
        /// <summary>
        /// A fixed step of 0.02 seconds scaled by timeScale, unlike Unity, where deltaTime follows
        /// the real frame duration.
        /// </summary>
        public static float deltaTime => 0.02f * timeScale;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Application
    {
        public static void OpenURL(string url)
        {
            // Only logs the address; Unity would open it.
            Debug.Log("OpenURL " + url);
        }

        public static void LoadLevel(string name)
        {
            SceneManager.LoadScene(name);
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            // Nothing loads until allowSceneActivation is set true, progress stays 0.9 and isDone
            // stays false; Unity starts loading at once and activates the scene by default.
            return new AsyncOperation { scene = name };
        }
    }

    public class AsyncOperation
    {
        internal string scene;
        public float progress = 0.9f;
        public bool isDone;

        public bool allowSceneActivation
        {
            set
            {
                if (value)
                {
                    SceneManager.LoadScene(scene);
                }
            }
        }
    }

    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, string> prefs;

        /// <summary>
        /// Values live in a tab-separated PlayerPrefs.txt in the working folder, rewritten on every
        /// set, not in Unity's platform store.
        /// </summary>
        static Dictionary<string, string> Prefs => prefs ??= File.Exists(FileName) ? File.ReadAllLines(FileName).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();

        static void Save()
        {
            File.WriteAllLines(FileName, Prefs.Select(p => p.Key + "\t" + p.Value));
        }

        public static bool HasKey(string key)
        {
            return Prefs.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return HasKey(key) ? int.Parse(Prefs[key]) : defaultValue;
        }

        public static string GetString(string key)
        {
            return HasKey(key) ? Prefs[key] : "";
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Prefs.Clear();
            Save();
        }
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying;

        public void Play()
        {
            // Only sets the flag, which nothing clears, and no sound plays, unlike Unity, where
            // isPlaying goes false when the clip ends.
            isPlaying = true;
        }

        protected internal override string State()
        {
            return isPlaying ? "playing" : "silent";
        }
    }

    public static class RenderSettings
    {
        public static Material skybox;
        public static float ambientIntensity = 1f;
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;

        protected internal override string State()
        {
            return "intensity " + intensity;
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return textures.GetValueOrDefault(name);
        }

        public override string ToString()
        {
            return string.Join(" ", textures.Values.Select(t => t.name).Prepend(name));
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData = new TerrainData();

        protected internal override string State()
        {
            return "splats " + string.Join(" ", terrainData.splatPrototypes.Select(s => s.texture));
        }
    }

    public class TerrainData
    {
        public SplatPrototype[] splatPrototypes = new SplatPrototype[0];
    }

    public class SplatPrototype
    {
        public Texture2D texture;
    }

    public class Camera : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.GetValueOrDefault(name);
        }

        protected internal override string State()
        {
            return string.Join(", ", bools);
        }
    }

    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePosition = 14
    }

    public class Rigidbody : Component
    {
        public RigidbodyConstraints constraints;

        protected internal override string State()
        {
            return constraints.ToString();
        }
    }

    public class Collider : Behaviour
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.pending = sceneName;
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public bool interactable = true;
        public Action onClick;

        protected internal override string State()
        {
            return (interactable ? "tappable, " : "can't be tapped, ") + GetComponentInChildren<Text>();
        }
    }

    public class Image : Behaviour
    {
        public Sprite sprite;

        protected internal override string State()
        {
            return "sprite " + sprite;
        }
    }

    public class Text : Behaviour
    {
        public string text = "";

        protected internal override string State()
        {
            return enabled ? "\"" + text + "\"" : "hidden";
        }
    }

    public class Slider : Behaviour
    {
        public float value;

        protected internal override string State()
        {
            return value.ToString();
        }
    }
}
