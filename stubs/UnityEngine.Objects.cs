// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Transform, RectTransform,
// Behaviour, MonoBehaviour, ScriptableObject and the engine components the scripts use (Camera, renderers,
// Animator, Animation, ParticleSystem, BoxCollider2D, AudioSource) with Sprite, Material, AudioClip and AnimationClip.
// Positions follow the parent's position only (no parent rotation or scale).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        string objName = "";
        internal bool destroyed;

        public virtual string name { get => objName; set => objName = value; }
        public int GetInstanceID() => id;

        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        /// <summary>A destroyed object equals null, like Unity's.</summary>
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !Alive(a) && !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && !Alive(this);
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, default);
        /// <summary>Only the identity rotation is supported: the clone starts unrotated.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position);
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        /// <summary>Components on active objects of the scene, in hierarchy order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find<T>(typeof(T)).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool self = true, asset;

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) : this(name, new Type[0]) { }
        /// <summary>A new root object of the scene with a Transform and the given components.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(new Transform());
            Engine.roots.Add(this);
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(bool clone) { }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t) { transform = t; components.Insert(0, t); }
            else components.Add(c);
        }

        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            if (was != activeInHierarchy) Engine.Activation(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the RequireComponent ones first; Awake and OnEnable run at once when the object is active.</summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.ReplaceWith(new RectTransform());
                return transform;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Cloner.Normalize(c, type, 0);
            Attach(c);
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }

        /// <summary>Depth first, this object first; only active objects unless includeInactive.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = Collect<T>(includeInactive, false);
            return all.Count > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(includeInactive, false).ToArray();

        List<T> Collect<T>(bool includeInactive, bool selfOnly)
        {
            var list = new List<T>();
            if (!includeInactive && !activeInHierarchy) return list;
            foreach (var c in components) if (c is T t) list.Add(t);
            if (!selfOnly)
                foreach (var child in transform.kids) list.AddRange(child.gameObject.Collect<T>(includeInactive, false));
            return list;
        }

        /// <summary>Calls the method of that name (private too) on every MonoBehaviour of this active object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour b) Engine.Send(b, methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal List<Transform> kids = new List<Transform>();
        [SerializeField] internal Vector3 localPos, localEuler;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform GetChild(int index) => kids[index];
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 position
        {
            get => parentT is null ? localPos : parentT.position + localPos;
            set => localPos = parentT is null ? value : value - parentT.position;
        }
        /// <summary>Angles add up along the parents (right for turns about one axis).</summary>
        public Vector3 eulerAngles
        {
            get => parentT is null ? localEuler : Wrap(parentT.eulerAngles + localEuler);
            set => localEuler = Wrap(parentT is null ? value : value - parentT.eulerAngles);
        }

        static float Wrap(float a) { a %= 360f; return a < 0 ? a + 360f : a; }
        static Vector3 Wrap(Vector3 v) => new Vector3(Wrap(v.x), Wrap(v.y), Wrap(v.z));

        public void SetParent(Transform p) { SetParent(p, true); }

        /// <summary>Moves this object under p (last child), or to the scene's roots when p is null.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            Vector3 world = position, euler = eulerAngles;
            bool was = gameObject.activeInHierarchy;
            Siblings().Remove(this);
            parentT = p;
            if (p is null) { if (!gameObject.asset) Engine.roots.Add(gameObject); }
            else p.kids.Add(this);
            if (worldPositionStays) { position = world; eulerAngles = euler; }
            if (was != gameObject.activeInHierarchy) Engine.Activation(gameObject, !was);
        }

        public void SetAsFirstSibling()
        {
            var list = Siblings();
            if (list.Remove(this)) list.Insert(0, this);
        }

        /// <summary>The parent's children, or the scene's roots as transforms (a live view).</summary>
        internal IList<Transform> Siblings() => parentT is null ? new RootList(gameObject.asset) : parentT.kids;

        internal void ReplaceWith(Transform t)
        {
            t.localPos = localPos; t.localEuler = localEuler; t.parentT = parentT; t.kids = kids;
            foreach (var k in kids) k.parentT = t;
            if (parentT != null) parentT.kids[parentT.kids.IndexOf(this)] = t;
            gameObject.components.Remove(this);
            gameObject.Attach(t);
            destroyed = true;
        }

        sealed class RootList : System.Collections.ObjectModel.Collection<Transform>
        {
            readonly bool asset;
            public RootList(bool asset) : base(new List<Transform>()) { this.asset = asset; if (!asset) foreach (var g in Engine.roots) Items.Add(g.transform); }
            protected override void InsertItem(int i, Transform t) { if (!asset) Engine.roots.Insert(i, t.gameObject); base.InsertItem(i, t); }
            protected override void RemoveItem(int i) { if (!asset) Engine.roots.RemoveAt(i); base.RemoveItem(i); }
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta;
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        /// <summary>The local position's x and y (centred anchors and pivot).</summary>
        public Vector2 anchoredPosition
        {
            get => localPos;
            set => localPos = new Vector3(value.x, value.y, localPos.z);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        /// <summary>Turning a MonoBehaviour off or on sends OnDisable/OnEnable when its object is active.</summary>
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour b) Engine.EnabledChanged(b);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnableSent, started;

        /// <summary>Runs the routine to its first yield now; it ends when this object is deactivated or destroyed.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() { Engine.StopCoroutines(this); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>A new instance with its serialized fields filled (never null); gets Awake and OnEnable.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.Normalize(o, type, 0);
            Engine.Send(o, "Awake", null);
            Engine.Send(o, "OnEnable", null);
            return o;
        }
    }

    /// <summary>A blank placeholder; its public constructor is for the host only (new Sprite { name = ... }).</summary>
    public class Sprite : Object { }
    /// <summary>A blank placeholder; its public constructor is for the host only (new Material { name = ... }).</summary>
    public class Material : Object { }
    /// <summary>A blank placeholder; its public constructor is for the host only (new AudioClip { name = ... }).</summary>
    public class AudioClip : Object { }

    public class Camera : Behaviour
    {
        [SerializeField] float m_OrthographicSize = 5;
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        /// <summary>Screen.width / Screen.height.</summary>
        public float aspect => (float)Screen.width / Screen.height;
        /// <summary>The first enabled Camera on an active object of the scene.</summary>
        public static Camera main => Engine.Find<Camera>(typeof(Camera)).Find(c => c.enabled);

        /// <summary>Orthographic, looking along +z: screen (0,0) is the bottom left of the view.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width * 2 - 1) * orthographicSize * aspect,
                c.y + (p.y / Screen.height * 2 - 1) * orthographicSize, c.z + p.z);
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        public Material material { get => m_Material; set => m_Material = value; }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Vector2 m_Size = Vector2.one;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Vector2 size { get => m_Size; set => m_Size = value; }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying => playing;
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
    }

    public class Animator : Behaviour
    {
        [SerializeField] float m_Speed = 1;
        public float speed { get => m_Speed; set => m_Speed = value; }
        /// <summary>No states or clips run here.</summary>
        public void Play(string stateName) { }
    }

    /// <summary>A blank clip with events: no curves, so its length is its last event's time.
    /// Its public constructor is for the host only (new AnimationClip { name = ... }).</summary>
    public class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
        public float length { get { float end = 0; foreach (var e in events) end = Math.Max(end, e.time); return end; } }
        public void AddEvent(AnimationEvent evt) { events.Add(evt); }
    }

    public class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
    }

    /// <summary>Its clip plays when its object becomes active (playAutomatically), sends each event to the object's
    /// scripts when it reaches the event's time and stops at its end. Clips are not named here: Play(name) plays
    /// the clip, and without one a play lasts until Stop.</summary>
    public class Animation : Behaviour
    {
        [SerializeField] AnimationClip m_Clip;
        bool playing;
        double start, played;
        public AnimationClip clip { get => m_Clip; set => m_Clip = value; }
        public bool isPlaying => playing;
        public bool Play()
        {
            playing = true;
            start = Engine.Now;
            played = -1;
            if (m_Clip != null && !Engine.animations.Contains(this)) Engine.animations.Add(this);
            return true;
        }
        public bool Play(string animation) => Play();
        public void PlayQueued(string animation) { Play(); }
        public void Stop() { playing = false; }

        /// <summary>Once a frame while the clip plays: the events it passed, then its end (or its object's deactivation) stops it.</summary>
        internal void Tick()
        {
            if (!playing || destroyed || !gameObject.activeInHierarchy) { playing = false; return; }
            double was = played;
            played = Engine.Now - start + 1e-4;
            foreach (var e in m_Clip.events.ToArray())
                if (e.time > was && e.time <= played) gameObject.SendMessage(e.functionName);
            if (played >= m_Clip.length) playing = false;
        }
    }

    public class Collider2D : Behaviour { }
    public class BoxCollider2D : Collider2D { }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_Mute, m_Loop;
        bool playing;
        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        /// <summary>True from Play until Stop (clips have no length here).</summary>
        public bool isPlaying => playing;
        public void Play() { playing = isActiveAndEnabled && clip != null; }
        public void Stop() { playing = false; }

        /// <summary>For the host only: how many one-shots were played (not muted, source active and enabled).</summary>
        public static int HostOneShots;
        /// <summary>For the host only: the clip name of the last one-shot played.</summary>
        public static string HostLastOneShot;

        public void PlayOneShot(AudioClip clip)
        {
            if (mute || !isActiveAndEnabled || clip == null) return;
            HostOneShots++;
            HostLastOneShot = clip.name;
        }
    }
}
