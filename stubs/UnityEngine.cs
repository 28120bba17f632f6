// Stand-in for the Unity engine (UnityEngine): objects, components, prefabs, coroutines on virtual time,
// JsonUtility, PlayerPrefs, Application, textures and audio. No rendering, no sound device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class Header : Attribute { public Header(string _header) { } }

    public class Object
    {
        public string name;
        internal bool destroyed;

        // a destroyed object equals null, as in Unity
        public static bool operator ==(Object _a, Object _b)
        {
            if (_a is null) return _b is null || _b.destroyed;
            if (_b is null) return _a.destroyed;
            return ReferenceEquals(_a, _b);
        }
        public static bool operator !=(Object _a, Object _b) => !(_a == _b);
        public override bool Equals(object _other) => ReferenceEquals(this, _other);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T _original, Transform _parent) where T : Object
        {
            GameObject _source = _original as GameObject ?? ((Component)(Object)_original).gameObject;
            var _map = new Dictionary<Object, Object>();
            GameObject _copy = Clone(_source, _parent, _map);
            _copy.name = _source.name + "(Clone)";
            foreach (Object _new in _map.Values.ToList())
            {
                if (_new is not Component _c || _c is Transform) continue;
                for (Type _t = _c.GetType(); _t != typeof(Object); _t = _t.BaseType)
                {
                    foreach (FieldInfo _f in _t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object _value = _f.GetValue(_c);
                        // Only fields holding an Object or an array of Objects are remapped to the
                        // copies; references inside a List still point into the original
                        // hierarchy, unlike Unity.
                        if (_value is Object _o && _map.TryGetValue(_o, out Object _mapped)) _f.SetValue(_c, _mapped);
                        else if (_value is Object[] _array)
                        {
                            var _newArray = (Object[])_array.Clone();
                            for (int i = 0; i < _newArray.Length; i++)
                                if (_newArray[i] is not null && _map.TryGetValue(_newArray[i], out Object _m)) _newArray[i] = _m;
                            _f.SetValue(_c, _newArray);
                        }
                    }
                }
            }
            if (_copy.activeInHierarchy) Loop.Awaken(_copy);
            return _original is GameObject ? (T)(Object)_copy : (T)_map[_original];
        }

        static GameObject Clone(GameObject _source, Transform _parent, Dictionary<Object, Object> _map)
        {
            var _copy = new GameObject(_source.name, _parent) { tag = _source.tag, active = _source.active };
            _map[_source] = _copy;
            _map[_source.transform] = _copy.transform;
            _copy.transform.localPosition = _source.transform.localPosition;
            _copy.transform.sizeDelta = _source.transform.sizeDelta;
            _copy.transform.pivot = _source.transform.pivot;
            foreach (Component _c in _source.components)
            {
                if (_c is Transform) continue;
                // Each component is copied field by field with MemberwiseClone, so private and
                // non-serialized fields are copied too and lists or other reference fields stay
                // shared with the source, where Unity copies only serialized fields and gives the
                // copy its own lists.
                Component _new = (Component)_c.MemberwiseCloneComponent();
                _copy.components.Add(_new);
                _map[_c] = _new;
            }
            foreach (Transform _child in _source.transform.children)
                Clone(_child.gameObject, _copy.transform, _map);
            return _copy;
        }

        public static void Destroy(Object _object)
        {
            // Only a GameObject is queued for destruction; a component passed here is ignored,
            // while Unity removes it, and no OnDisable or OnDestroy is sent in this stub.
            if (_object is GameObject _go) Loop.destroying.Add(_go);
        }

        /// <summary>
        /// A component passed here throws an invalid cast, where Unity keeps that component's
        /// GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object _object)
        {
            ((GameObject)_object).kept = true;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Peer peer;
        internal bool active = true;
        internal bool kept;
        internal readonly bool isPrefab;
        internal readonly List<Component> components = new();
        public readonly RectTransform transform;

        public GameObject(string _name, Transform _parent = null, bool _prefab = false)
        {
            name = _name;
            peer = Peer.Current;
            isPrefab = _prefab;
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            if (_parent != null)
            {
                transform.parentTransform = _parent;
                _parent.children.Add(transform);
            }
            else if (!_prefab) peer.scene.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed &&
            (transform.parentTransform == null ? !isPrefab : transform.parentTransform.gameObject.activeInHierarchy);

        /// <summary>
        /// Deactivating sends nothing, and activating calls only Awake and queues Start, while
        /// Unity also sends OnEnable and OnDisable.
        /// </summary>
        public void SetActive(bool _active)
        {
            active = _active;
            if (activeInHierarchy) Loop.Awaken(this);
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() where T : class => components.OfType<T>().ToArray();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type _type)
        {
            var _c = (Component)Activator.CreateInstance(_type);
            _c.gameObject = this;
            components.Add(_c);
            if (activeInHierarchy) Loop.Awaken(this);
            return _c;
        }

        public IEnumerable<GameObject> Descendants()
        {
            yield return this;
            foreach (Transform _child in transform.children.ToList())
                foreach (GameObject _d in _child.gameObject.Descendants())
                    yield return _d;
        }

        public static GameObject FindGameObjectWithTag(string _tag) =>
            Peer.Current.scene.ToList().SelectMany(_g => _g.Descendants()).FirstOrDefault(_g => _g.tag == _tag && _g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awoken;
        public RectTransform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        internal object MemberwiseCloneComponent() => MemberwiseClone();
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new();
        public Vector3 localPosition;
        public int childCount => children.Count;
        public Transform GetChild(int _index) => children[_index];
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator _routine) => Loop.StartCoroutine(this, _routine);
        public void StopCoroutine(Coroutine _routine)
        {
            if (_routine != null) _routine.stopped = true;
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine _c in Loop.coroutines)
                if (_c.owner == this) _c.stopped = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal bool stopped;
    }
    public class WaitForSeconds
    {
        internal float seconds;
        internal float until;
        public WaitForSeconds(float _seconds) { seconds = _seconds; }
    }
    public class WaitForFixedUpdate { }
    public class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> _predicate) { predicate = _predicate; }
    }

    /// <summary>
    /// A player's machine: its scene, data folder, PlayerPrefs, Steam user, mouse and the project's static fields.
    /// </summary>
    public class Peer
    {
        public static Peer Current;
        public static readonly List<Peer> All = new();
        public static Assembly project;
        static List<FieldInfo> projectStatics;

        public readonly string name;
        public readonly string persistentDataPath;
        public readonly ulong steamId;
        public readonly List<Peer> friends = new();
        public bool closed;
        public readonly List<GameObject> scene = new();
        internal readonly Dictionary<string, int> prefs = new();
        public readonly InputSystem.Mouse mouse = new();
        readonly Dictionary<FieldInfo, object> statics = new();

        public Peer(string _name, string _dataPath)
        {
            name = _name;
            persistentDataPath = _dataPath;
            Directory.CreateDirectory(_dataPath);
            steamId = 76561198000000001UL + (ulong)All.Count;
            All.Add(this);
        }

        // the game closes: its objects are gone and it leaves Steam
        public void Close()
        {
            closed = true;
            foreach (GameObject _go in scene.ToList()) Loop.DestroyNow(_go);
        }

        public static void Enter(Peer _peer)
        {
            if (_peer == Current) return;
            projectStatics ??= project.GetTypes().Where(_t => !_t.ContainsGenericParameters)
                .SelectMany(_t => _t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(_f => !_f.IsLiteral && !_f.IsInitOnly).ToList();
            foreach (FieldInfo _f in projectStatics)
            {
                if (Current != null) Current.statics[_f] = _f.GetValue(null);
                object _value = null;
                if (_peer == null || !_peer.statics.TryGetValue(_f, out _value))
                    _value = _f.FieldType.IsValueType ? Activator.CreateInstance(_f.FieldType) : null;
                _f.SetValue(null, _value);
            }
            Current = _peer;
        }
    }

    /// <summary>
    /// The frame loop: one fixed step a frame. Starts, delivered messages and callbacks, coroutines, then destroys and scene loads.
    /// </summary>
    public static class Loop
    {
        public static float time;
        public static int frame;
        public static int errors;
        static readonly List<(Peer peer, Action action)> messages = new();
        static readonly List<MonoBehaviour> starting = new();
        internal static readonly List<Coroutine> coroutines = new();
        internal static readonly List<GameObject> destroying = new();
        internal static readonly List<(Peer peer, int scene)> loading = new();

        public static void Post(Peer _peer, Action _action) => messages.Add((_peer, _action));

        public static void Run(Peer _peer, Action _action)
        {
            Peer _before = Peer.Current;
            Peer.Enter(_peer);
            try { _action(); }
            catch (Exception _e)
            {
                if (_e is TargetInvocationException && _e.InnerException != null) _e = _e.InnerException;
                errors++;
                Console.WriteLine("[" + _peer?.name + "] " + _e.GetType().Name + ": " + _e.Message + " " + _e.StackTrace?.Split('\n')[0].Trim());
            }
            Peer.Enter(_before);
        }

        internal static void Call(Component _c, string _method)
        {
            for (Type _t = _c.GetType(); _t != typeof(MonoBehaviour) && _t != null; _t = _t.BaseType)
            {
                MethodInfo _m = _t.GetMethod(_method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (_m != null) { Run(_c.gameObject.peer, () => _m.Invoke(_c, null)); return; }
            }
        }

        internal static void Awaken(GameObject _go)
        {
            if (building) return;
            foreach (Component _c in _go.components.ToList())
            {
                if (_c.awoken || _c is not MonoBehaviour _m) continue;
                _c.awoken = true;
                Call(_c, "Awake");
                starting.Add(_m);
            }
            foreach (Transform _child in _go.transform.children.ToList())
                if (_child.gameObject.activeSelf) Awaken(_child.gameObject);
        }
        public static bool building;

        internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            var _c = new Coroutine { owner = _owner, routine = _routine };
            Step(_c);
            coroutines.Add(_c);
            return _c;
        }

        static void Step(Coroutine _c)
        {
            if (!_c.routine.MoveNext()) { _c.stopped = true; return; }
            _c.frame = frame;
            if (_c.routine.Current is WaitForSeconds _w) _w.until = time + _w.seconds;
        }

        static bool Ready(Coroutine _c)
        {
            if (_c.frame >= frame) return false;
            switch (_c.routine.Current)
            {
                case WaitForSeconds _w: return time >= _w.until - 0.0001f;
                case WaitUntil _u: return Holds(_c, _u);
                default: return true;
            }
        }

        static bool Holds(Coroutine _c, WaitUntil _u)
        {
            bool _holds = false;
            Run(_c.owner.gameObject.peer, () => _holds = _u.predicate());
            return _holds;
        }

        static bool Idle()
        {
            coroutines.RemoveAll(_c => _c.stopped || _c.owner.destroyed || !_c.owner.gameObject.activeInHierarchy);
            return messages.Count == 0 && destroying.Count == 0 && loading.Count == 0
                && !starting.Any(_s => _s.gameObject.activeInHierarchy)
                && !coroutines.Any(_c => _c.routine.Current is WaitUntil _u && Holds(_c, _u));
        }

        /// <summary>
        /// Only Awake and Start are ever called on scripts; Update, FixedUpdate and LateUpdate are
        /// never sent, unlike Unity's player loop.
        /// </summary>
        public static void Frame()
        {
            frame++;
            time += Time.fixedDeltaTime;

            List<MonoBehaviour> _starts = starting.ToList();
            starting.Clear();
            foreach (MonoBehaviour _s in _starts)
            {
                if (_s.destroyed) continue;
                if (!_s.gameObject.activeInHierarchy) { starting.Add(_s); continue; }
                Call(_s, "Start");
            }

            var _messages = messages.ToList();
            messages.Clear();
            foreach (var (_peer, _action) in _messages)
                if (!_peer.closed) Run(_peer, _action);

            foreach (Coroutine _c in coroutines.ToList())
            {
                if (_c.stopped || _c.owner.destroyed || !_c.owner.gameObject.activeInHierarchy) { _c.stopped = true; continue; }
                if (Ready(_c)) Run(_c.owner.gameObject.peer, () => Step(_c));
            }
            coroutines.RemoveAll(_c => _c.stopped);

            foreach (GameObject _go in destroying.ToList()) DestroyNow(_go);
            destroying.Clear();

            var _loads = loading.ToList();
            loading.Clear();
            foreach (var (_peer, _scene) in _loads)
                Run(_peer, () => SceneManagement.SceneManager.Build(_scene));
        }

        internal static void DestroyNow(GameObject _go)
        {
            if (_go.transform.parentTransform != null) _go.transform.parentTransform.children.Remove(_go.transform);
            else _go.peer.scene.Remove(_go);
            foreach (GameObject _d in _go.Descendants())
            {
                _d.destroyed = true;
                foreach (Component _c in _d.components) _c.destroyed = true;
            }
        }

        public static void RunUntilIdle()
        {
            for (int i = 0; i < 100000 && !Idle(); i++) Frame();
        }

        public static void Wait(float _seconds)
        {
            for (int i = 0; i < MathF.Round(_seconds / Time.fixedDeltaTime); i++) Frame();
            RunUntilIdle();
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Debug
    {
        /// <summary>
        /// Prints to the console with the current peer's name in brackets, which Unity's log does
        /// not add.
        /// </summary>
        public static void Log(object _message) => Console.WriteLine("[" + Peer.Current?.name + "] " + _message);
    }

    public static class Random
    {
        static readonly System.Random random = new();
        public static int Range(int _min, int _max) => random.Next(_min, _max);
    }

    public static class Mathf
    {
        public static int Abs(int _value) => Math.Abs(_value);
        public static int Max(int _a, int _b) => Math.Max(_a, _b);
        public static float Ceil(float _value) => MathF.Ceiling(_value);
        public static float Sqrt(float _value) => MathF.Sqrt(_value);
        public static float Pow(float _value, float _power) => MathF.Pow(_value, _power);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float _r, float _g, float _b, float _a = 1) { r = _r; g = _g; b = _b; a = _a; }
        public static Color red => new Color(1, 0, 0);
        public static Color black => new Color(0, 0, 0);
        public static Color white => new Color(1, 1, 1);
        /// <summary>
        /// Gives a hex string of red, green and blue without alpha, where Unity prints an RGBA
        /// tuple of floats.
        /// </summary>
        public override string ToString() => "#" + string.Concat(new[] { r, g, b }.Select(_v => ((int)MathF.Round(_v * 255)).ToString("X2")));
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float _x, float _y) { x = _x; y = _y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float _x, float _y, float _z = 0) { x = _x; y = _y; z = _z; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float _x, float _y, float _width, float _height) { x = _x; y = _y; width = _width; height = _height; }
    }

    public class Camera : Component { }

    public static class RectTransformUtility
    {
        // the screen point relative to the rect's pivot; the rect's place is the sum of the local positions above it
        public static bool ScreenPointToLocalPointInRectangle(RectTransform _rect, Vector2 _screenPoint, Camera _camera, out Vector2 _localPoint)
        {
            // The camera, rotation, scale and anchors are ignored and the result is always true,
            // whereas Unity returns false when the point does not reach the rect's plane.
            float _x = _screenPoint.x, _y = _screenPoint.y;
            for (Transform _t = _rect; _t != null; _t = _t.parentTransform)
            {
                _x -= _t.localPosition.x;
                _y -= _t.localPosition.y;
            }
            _localPoint = new Vector2(_x, _y);
            return true;
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json writes public fields and public properties but skips private fields
        /// marked SerializeField, whereas Unity's JsonUtility writes public and SerializeField
        /// fields and no properties.
        /// </summary>
        public static string ToJson(object _object, bool _prettyPrint) =>
            JsonSerializer.Serialize(_object, _object.GetType(), new JsonSerializerOptions { IncludeFields = true, WriteIndented = _prettyPrint });
        public static T FromJson<T>(string _json) => JsonSerializer.Deserialize<T>(_json, new JsonSerializerOptions { IncludeFields = true });
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in memory for each peer and are never saved to disk, unlike Unity's
        /// PlayerPrefs.
        /// </summary>
        public static void SetInt(string _key, int _value) => Peer.Current.prefs[_key] = _value;
        public static int GetInt(string _key, int _default = 0) => Peer.Current.prefs.TryGetValue(_key, out int _v) ? _v : _default;
    }

    public static class Application
    {
        public static string persistentDataPath => Peer.Current.persistentDataPath;
        /// <summary>
        /// A fixed value, not the project's version setting.
        /// </summary>
        public static string version => "1.0";
        public static void Quit()
        {
            // Closes the current peer and destroys its scene at once, while Unity ignores Quit in
            // the editor.
            Debug.Log("Quit");
            Peer.Current.Close();
        }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int _width, int _height) { width = _width; height = _height; }

        // decodes PNG or JPEG; on failure the texture stays as it was
        public bool LoadImage(byte[] _data)
        {
            // Only width and height are taken and no pixels are kept, unlike Unity's texture.
            try
            {
                StbImageSharp.ImageResult _image = StbImageSharp.ImageResult.FromMemory(_data);
                width = _image.Width;
                height = _image.Height;
                return true;
            }
            catch (Exception) { return false; }
        }
    }

    public class AudioClip : Object
    {
        public int samples, channels, frequency;
        internal float[] data;
        public float length => (float)samples / frequency;

        /// <summary>
        /// The stream flag is ignored.
        /// </summary>
        public static AudioClip Create(string _name, int _lengthSamples, int _channels, int _frequency, bool _stream) =>
            new AudioClip { name = _name, samples = _lengthSamples, channels = _channels, frequency = _frequency, data = new float[_lengthSamples * _channels] };

        public bool SetData(float[] _data, int _offsetSamples)
        {
            Array.Copy(_data, 0, data, _offsetSamples * channels, Math.Min(_data.Length, data.Length - _offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Component
    {
        readonly List<(AudioClip clip, float end)> playing = new();

        public void PlayOneShot(AudioClip _clip) => playing.Add((_clip, Loop.time + _clip.length));
        public void Stop() => playing.Clear();
        public IEnumerable<AudioClip> Playing => playing.Where(_p => _p.end > Loop.time).Select(_p => _p.clip);
    }
}
