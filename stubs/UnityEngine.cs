// Stand-in for the Unity engine (UnityEngine), the host of the scripts in src/, which is not
// rebuilt here. It holds only the members that src/ calls, with the engine's plain rules that the
// scripts rely on: GameObjects with components and active state, Awake and OnEnable when a
// component is added or its object activated, OnDisable on deactivation, Start once before the
// first Update, Update then OnGUI each frame, Invoke by method name, Destroy at the end of the
// frame, Instantiate as "X(Clone)", PlayerPrefs kept in a file, Resources.Load of a text file from
// Resources/ beside the program. It draws and plays nothing. Positions of children add to their
// parent's position; rotations are not composed. Host.Tick() runs one frame, Host.Clear() empties
// the scene; Input's setters stand for the mouse and keyboard.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly List<(MonoBehaviour target, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs one frame of 0.02 s: Start where due, Update, due Invokes, OnGUI, Destroy.</summary>
        public static void Tick()
        {
            // Unlike Unity, a frame here calls no FixedUpdate or LateUpdate on any script.
            var live = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Behaviour>().ToList();
            foreach (var b in live)
                if (Runs(b) && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (var b in live)
                if (Runs(b)) Call(b, "Update");
            foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
                if (invokes.Remove(i) && i.target) Call(i.target, i.method);
            // OnGUI runs once a frame here, while Unity calls it several times a frame, once for
            // each GUI event such as layout and repaint.
            foreach (var b in live)
                if (Runs(b)) Call(b, "OnGUI");
            foreach (var o in doomed.ToList()) Remove(o);
            doomed.Clear();
            Input.EndFrame();
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
        }

        /// <summary>Destroys every object and clears pending calls, time, input and the level asked for.</summary>
        public static void Clear()
        {
            foreach (var g in objects.ToList()) Remove(g);
            doomed.Clear();
            invokes.Clear();
            Time.time = Time.timeSinceLevelLoad = 0;
            Input.EndFrame();
            Input.SetMouseButton(false);
            Application.loadedLevelName = null;
            Application.quitRequested = false;
        }

        static bool Runs(Behaviour b) { return b && b.enabled && b.gameObject.activeInHierarchy; }

        internal static void Call(Component c, string name)
        {
            var key = (c.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static void Invoke(MonoBehaviour target, string method, float delay) { invokes.Add((target, method, Time.time + delay)); }
        internal static void CancelInvoke(MonoBehaviour target, string method) { invokes.RemoveAll(i => i.target == target && i.method == method); }
        internal static void Destroy(Object o) { doomed.Add(o); }

        static void Remove(Object o)
        {
            // Unlike Unity, destroying here calls neither OnDisable nor OnDestroy on the object's
            // scripts.
            if (o is GameObject g && !g.destroyed)
            {
                foreach (var child in g.transform.children.ToList()) Remove(child.gameObject);
                g.transform.parent?.children.Remove(g.transform);
                objects.Remove(g);
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
        }

        internal static GameObject Clone(GameObject src, Transform parent)
        {
            var go = new GameObject(src.name) { tag = src.tag };
            go.active = src.active;
            go.transform.parent = parent;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localEulerAngles = src.transform.localEulerAngles;
            // MemberwiseClone is shallow, so a clone's reference fields still point at the
            // original's objects and lists; Unity's Instantiate copies serialized fields and
            // points references inside the copied hierarchy at the copy.
            foreach (var c in src.components.Where(c => !(c is Transform))) go.components.Add(c.CloneFor(go));
            foreach (var child in src.transform.children) Clone(child.gameObject, go.transform);
            return go;
        }
    }

    public class Object
    {
        string objectName;
        internal bool destroyed;
        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b) { return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { if (obj) Host.Destroy(obj); }

        public static Object Instantiate(Object original)
        {
            var go = Host.Clone((GameObject)original, null);
            go.name = original.name + "(Clone)";
            if (go.activeInHierarchy) go.Propagate(true);
            return go;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // Awake and OnEnable have already run inside Instantiate(original), so they see the
            // original's position; Unity places the object before calling them.
            var go = (GameObject)Instantiate(original);
            go.transform.position = position;
            go.transform.rotation = rotation;
            return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public string tag = "Untagged";
        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Host.objects.Add(this);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Propagate(!was);
        }

        internal void Propagate(bool on)
        {
            foreach (var c in components.ToList()) c.Activate(on);
            foreach (var child in transform.children.ToList())
                if (child.gameObject.active) child.gameObject.Propagate(on);
        }

        public T AddComponent<T>() where T : Component { return (T)Add(typeof(T)); }

        Component Add(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(r.requiredComponent.IsInstanceOfType)) Add(r.requiredComponent);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) c.Activate(true);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that no object has gives null here, while Unity throws for a tag that is not
            // defined.
            return Host.objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        internal virtual bool IsEnabled { get { return true; } }

        internal void Activate(bool on)
        {
            if (on && !awoken) { awoken = true; Host.Call(this, "Awake"); }
            if (awoken && IsEnabled) Host.Call(this, on ? "OnEnable" : "OnDisable");
        }

        internal Component CloneFor(GameObject go)
        {
            var c = (Component)MemberwiseClone();
            c.gameObject = go;
            c.awoken = c.started = false;
            return c;
        }
    }

    public class Behaviour : Component
    {
        bool on = true;
        internal override bool IsEnabled { get { return on; } }

        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                if (awoken && gameObject.activeInHierarchy) Host.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) { Host.Invoke(this, methodName, time); }
        public void CancelInvoke(string methodName) { Host.CancelInvoke(this, methodName); }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Vector3 localEulerAngles { get; set; }
        public Quaternion localRotation { get { return new Quaternion { eulerAngles = localEulerAngles }; } set { localEulerAngles = value.eulerAngles; } }
        public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
        public void Rotate(Vector3 eulers) { localEulerAngles += eulers; }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3 v && this == v; }
        public override int GetHashCode() { return (x, y, z).GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 gap = target - current;
            float distance = gap.magnitude;
            return distance <= maxDistanceDelta ? target : current + gap * (maxDistanceDelta / distance);
        }
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
    }

    public static class Mathf
    {
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int value) { return Math.Abs(value); }

        /// <summary>A critically damped spring toward target, over about smoothTime seconds.</summary>
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            float omega = 2f / smoothTime;
            float x = omega * Time.deltaTime;
            float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = current - target;
            float temp = (currentVelocity + omega * change) * Time.deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * decay;
            // Unlike Unity's SmoothDamp, this keeps no maximum speed, no floor on smoothTime and
            // no check that stops at the target instead of passing it.
            return target + (change + temp) * decay;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 s per Tick, while Unity measures the real frame time.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
        public static float time { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public static class Random
    {
        static readonly System.Random source = new System.Random();
        public static int Range(int min, int max) { return source.Next(min, max); }
        /// <summary>
        /// Here max is never returned; Unity's float Range can return max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)source.NextDouble() * (max - min); }
    }

    public enum KeyCode { None, Escape }

    public static class Input
    {
        static bool held, heldBefore;
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static void SetMouseButton(bool down) { held = down; }
        public static void SetKeyDown(KeyCode key) { keysDown.Add(key); }
        /// <summary>
        /// Only button 0 is ever held here, while Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && held && !heldBefore; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        internal static void EndFrame() { heldBefore = held; keysDown.Clear(); }
    }

    /// <summary>Kept as key=value lines in FilePath, written on every change.</summary>
    public static class PlayerPrefs
    {
        public static string FilePath = "PlayerPrefs.txt";
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (var line in File.ReadAllLines(FilePath).Where(l => l.Contains('=')))
                            values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
                return values;
            }
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key) { return Values.TryGetValue(key, out var v) ? v : ""; }
        public static int GetInt(string key) { return int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0; }
        public static float GetFloat(string key) { return float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0f; }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }

        public static void DeleteAll()
        {
            Values.Clear();
            File.WriteAllText(FilePath, "");
        }
    }

    /// <summary>Loads no level: it records and prints the level asked for.</summary>
    public static class Application
    {
        public static string loadedLevelName { get; internal set; }
        public static bool quitRequested { get; internal set; }

        public static void LoadLevel(string name)
        {
            loadedLevelName = name;
            Console.WriteLine("Level asked for: " + name);
        }

        public static void Quit()
        {
            // Only records the request; a Unity player closes.
            quitRequested = true;
            Console.WriteLine("Quit asked for");
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            // Any matching file comes back as a TextAsset with its text, while Unity returns an
            // asset of its own type.
            return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Texture : Object { }
    public class Texture2D : Texture
    {
        /// <summary>
        /// The size is ignored here, unlike Unity, where a texture keeps its width and height.
        /// </summary>
        public Texture2D(int width, int height) { }
    }
    public class Sprite : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out var f) ? f : 0f; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;
    }

    /// <summary>Plays no animation.</summary>
    public class Animator : Behaviour
    {
        public void SetTrigger(string name) { }
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    /// <summary>A unit box around its object's position, the only shape Physics.Raycast hits.</summary>
    public class BoxCollider : Component { }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Unlike Unity, which returns the first enabled camera tagged MainCamera, this doesn't
        /// check that the camera is enabled.
        /// </summary>
        public static Camera main { get { return GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>(); } }

        /// <summary>One screen unit is one world unit: the ray starts at the camera's depth and looks along +z.</summary>
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, position.y, transform.position.z), new Vector3(0, 0, 1)); }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float nearest = float.MaxValue;
            foreach (var go in Host.objects.Where(g => g.activeInHierarchy && g.GetComponent<BoxCollider>() != null))
            {
                Vector3 p = go.transform.position;
                // The ray's direction is ignored and +z is assumed, while Unity casts along the
                // direction given.
                float distance = p.z - ray.origin.z;
                if (Math.Abs(p.x - ray.origin.x) <= 0.5f && Math.Abs(p.y - ray.origin.y) <= 0.5f && distance >= 0 && distance <= maxDistance && distance < nearest)
                {
                    nearest = distance;
                    hitInfo.transform = go.transform;
                }
            }
            return hitInfo.transform != null;
        }
    }

    /// <summary>Draws nothing: it keeps the colour last set.</summary>
    public static class GUI
    {
        public static Color color { get; set; } = new Color(1, 1, 1, 1);
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed size here, while Unity reports the real screen or window size.
        /// </summary>
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
    }

    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type requiredComponent;
        public RequireComponent(Type requiredComponent) { this.requiredComponent = requiredComponent; }
    }
}
