// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): not the engine, only the
// members that src/ calls and what the player does for them, run frame by frame by a host program through Engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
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

        public static Vector3 zero => new Vector3(0, 0, 0);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

#pragma warning disable 660, 661
    public class Object
    {
        internal bool destroyed;

        // as in Unity, a destroyed object equals null
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        // once: a scene load also reaches the children that their parent destroyed
        public static void Destroy(Object obj)
        {
            if (obj.destroyed)
                return;
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                go.components.OfType<MonoBehaviour>().Where(b => b.awoken).ToList().ForEach(b => b.Send("OnDestroy"));
                go.components.ForEach(c => c.destroyed = true);
                go.transform.children.ForEach(child => Destroy(child.gameObject));
            }
        }

        // clones a GameObject with its children and components; given a component, returns the same component of the clone
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, null, position);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, null);

        // the clone is placed before its Awake
        private static T Instantiate<T>(T original, Transform parent, Vector3? position) where T : Object
        {
            GameObject source = Engine.GameObjectOf(original);
            GameObject clone = Clone(source, parent);
            clone.name = source.name + "(Clone)";
            if (position.HasValue)
                clone.transform.position = position.Value;
            Engine.Wake(clone);
            return original is Component c ? (T)(Object)clone.components[source.components.IndexOf(c)] : (T)(Object)clone;
        }

        private static GameObject Clone(GameObject original, Transform parent)
        {
            GameObject clone = new GameObject(original.name);
            clone.components.Clear();
            foreach (Component c in original.components)
            {
                Component copy = c.Copy();
                copy.gameObject = clone;
                clone.components.Add(copy);
            }
            clone.transform.children = new List<Transform>();
            clone.transform.parent = null;
            clone.transform.SetParent(parent);
            clone.activeSelf = original.activeSelf;
            foreach (Transform child in original.transform.children)
            {
                Clone(child.gameObject, clone.transform);
            }
            return clone;
        }
    }
#pragma warning restore 660, 661

    public class GameObject : Object
    {
        public string name;
        public bool prefab;    // kept out of the scene: runs nothing until it is instantiated
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponent(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.objects.Add(this);
        }

        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && !prefab && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform)components[0];

        /// <summary>
        /// Unity sends OnEnable or OnDisable when activity changes, but this stub sends neither.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Wake(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = AddComponent(new T());
            Engine.Wake(this);
            return c;
        }

        private T AddComponent<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() where T : Component => gameObject.components.OfType<T>().ToArray();

        /// <summary>
        /// Unlike Unity, whose default skips inactive children, this search also returns components
        /// on inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component =>
            GetComponent<T>() ?? transform.children.Select(child => child.GetComponentInChildren<T>()).FirstOrDefault(c => c is not null);

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        // calls the script's message method, with the argument where it takes one
        internal void Send(string message, params object[] args)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Transform parent { get; internal set; }
        internal List<Transform> children = new List<Transform>();
        private float angle;

        /// <summary>
        /// Only parent offsets are added, whereas Unity also applies the parent's rotation and
        /// scale.
        /// </summary>
        public Vector3 position
        {
            get => parent is null ? localPosition : new Vector3(parent.position.x + localPosition.x, parent.position.y + localPosition.y, 0);
            set => localPosition = parent is null ? value : new Vector3(value.x - parent.position.x, value.y - parent.position.y, 0);
        }

        public Vector3 eulerAngles => new Vector3(0, 0, angle);

        /// <summary>
        /// Only the z angle is kept, and x and y are ignored, unlike Unity's full 3D rotation.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            angle = ((angle + zAngle) % 360 + 360) % 360;
        }

        /// <summary>
        /// This matches direct children by exact name only. Unity's Find also accepts a
        /// slash-separated path.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.gameObject.name == name);

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    // the transform of UI objects
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = value;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1;
        public float mass = 1;
        public bool isKinematic;

        // the default force mode: the force acts over one physics step
        public void AddForce(Vector2 force)
        {
            velocity = velocity + new Vector2(force.x / mass * Time.deltaTime, force.y / mass * Time.deltaTime);
        }
    }

    public class Collider2D : Component
    {
        public Vector2 offset;
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public class AudioSource : Component
    {
        public string clip;

        public void Play()
        {
            Console.WriteLine(gameObject.name + " plays " + clip);
        }
    }

    public class Animator : Component
    {
        public void SetTrigger(string name)
        {
            Console.WriteLine(gameObject.name + " trigger " + name);
        }
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        internal static bool mouse, escape;

        public static bool GetMouseButtonDown(int button) => button == 0 && mouse;
        public static bool GetKeyDown(KeyCode key) => key == KeyCode.Escape && escape;
    }

    public static class Time
    {
        /// <summary>
        /// This is a fixed 1/60 second every frame, whereas Unity measures each frame's real
        /// duration.
        /// </summary>
        public static float deltaTime => 1f / 60;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// max is never returned here, though Unity's float Range includes it.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class PlayerPrefs
    {
        public static string path = "playerprefs.json";    // the file that the host names

        private static Dictionary<string, string> Load() =>
            File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue) => Load().TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;
        public static string GetString(string key, string defaultValue) => Load().TryGetValue(key, out string value) ? value : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        /// <summary>
        /// Every set writes the file at once, whereas Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Load();
            prefs[key] = value;
            File.WriteAllText(path, JsonSerializer.Serialize(prefs));
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            Engine.quit = true;
        }
    }

    // The player's side, which the host drives: the scene's objects, frames, physics and the quit request.
    public static class Engine
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        public static bool quit;
        internal static bool inFrame;
        private static HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();

        internal static GameObject GameObjectOf(Object obj) => obj as GameObject ?? ((Component)obj).gameObject;

        // Awake, once, for each script whose object is active
        internal static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToList())
            {
                b.awoken = true;
                b.Send("Awake");
            }
            go.transform.children.ToList().ForEach(child => Wake(child.gameObject));
        }

        private static List<T> Live<T>() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

        // one frame: the host's events (button presses), Start, Update, then physics
        public static void Frame(bool mouse = false, bool escape = false, Action events = null)
        {
            Input.mouse = mouse;
            Input.escape = escape;
            inFrame = true;
            events?.Invoke();
            List<MonoBehaviour> behaviours = Live<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                b.Send("Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.gameObject.activeInHierarchy))
            {
                b.Send("Update");
            }
            Step();
            inFrame = Input.mouse = Input.escape = false;
            objects.RemoveAll(o => o.destroyed);
            SceneManager.LoadPending();
        }

        private static void Step()
        {
            float dt = Time.deltaTime;
            foreach (Rigidbody2D body in Live<Rigidbody2D>())
            {
                if (!body.isKinematic)
                    body.velocity.y -= 9.81f * body.gravityScale * dt;
                body.transform.position = (Vector2)body.transform.position + new Vector2(body.velocity.x * dt, body.velocity.y * dt);
            }

            // boxes that start to overlap, one of them on a non-kinematic body
            List<BoxCollider2D> boxes = Live<BoxCollider2D>();
            HashSet<(BoxCollider2D, BoxCollider2D)> now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    BoxCollider2D a = boxes[i], b = boxes[j];
                    if (!Overlap(a, b) || !now.Add((a, b)) || touching.Contains((a, b)) || !(Dynamic(a) || Dynamic(b)))
                        continue;
                    // Overlapping bodies pass through each other with no contact response.
                    // OnCollisionEnter2D receives the other Collider2D here, where Unity passes a
                    // Collision2D.
                    string message = a.isTrigger || b.isTrigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D";
                    a.GetComponents<MonoBehaviour>().ToList().ForEach(s => s.Send(message, b));
                    b.GetComponents<MonoBehaviour>().ToList().ForEach(s => s.Send(message, a));
                }
            }
            touching = now;
        }

        private static bool Overlap(BoxCollider2D a, BoxCollider2D b)
        {
            Vector2 pa = (Vector2)a.transform.position + a.offset, pb = (Vector2)b.transform.position + b.offset;
            return Math.Abs(pa.x - pb.x) * 2 < a.size.x + b.size.x && Math.Abs(pa.y - pb.y) * 2 < a.size.y + b.size.y;
        }

        // the collider's body is on its object or the nearest parent that has one
        private static bool Dynamic(Collider2D collider)
        {
            for (Transform t = collider.transform; t is not null; t = t.parent)
            {
                Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                if (body is not null)
                    return !body.isKinematic;
            }
            return false;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class InputField : Component
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;
    }

    public static class SceneManager
    {
        private static readonly SortedDictionary<int, (string name, Action build)> scenes = new SortedDictionary<int, (string, Action)>();
        private static Scene active, pending = new Scene { buildIndex = -1 };

        // the host registers each scene with the function that builds it
        public static void AddScene(string name, int buildIndex, Action build)
        {
            scenes[buildIndex] = (name, build);
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => LoadScene(scenes.First(s => s.Value.name == sceneName).Key);

        // at the end of the frame when called during one
        public static void LoadScene(int sceneBuildIndex)
        {
            pending = new Scene { name = scenes[sceneBuildIndex].name, buildIndex = sceneBuildIndex };
            if (!Engine.inFrame)
                LoadPending();
        }

        internal static void LoadPending()
        {
            if (pending.buildIndex < 0)
                return;
            Engine.objects.ForEach(Object.Destroy);
            Engine.objects.Clear();
            active = pending;
            pending.buildIndex = -1;
            scenes[active.buildIndex].build();
        }
    }
}
