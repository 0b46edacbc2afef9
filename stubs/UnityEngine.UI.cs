// Stand-in for Unity's UI and event packages (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// Text, Image, Button, UnityEvent with runtime and persistent listeners, EventSystem and pointer raycasts.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>A serialized listener: a method of a target object, with an optional argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object target;
        [SerializeField] internal string method;
        [SerializeField] internal int kind; // 0 none, 1 object, 2 int, 3 float, 4 string, 5 bool
        [SerializeField] internal Object objectArgument;
        [SerializeField] internal int intArgument;
        [SerializeField] internal float floatArgument;
        [SerializeField] internal string stringArgument;
        [SerializeField] internal bool boolArgument;

        internal object Argument => kind switch
        {
            1 => objectArgument, 2 => intArgument, 3 => floatArgument, 4 => stringArgument, 5 => boolArgument, _ => null
        };

        internal void Invoke()
        {
            if (!target) return;
            foreach (var m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
                if (m.Name == method && m.GetParameters().Length == (kind == 0 ? 0 : 1))
                {
                    m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, kind == 0 ? null : new[] { Argument }, null);
                    return;
                }
            Debug.LogWarning("No public method " + method + " on " + target);
        }
    }

    /// <summary>Persistent calls (serialized, cloned by Instantiate) run first, then the runtime listeners.</summary>
    [Serializable]
    public class UnityEvent
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        /// <summary>For the host only: what the editor's event list sets up. method may be "set_enabled" etc.;
        /// arg is null (no argument) or an Object, int, float, string or bool.</summary>
        public void AddPersistentListener(Object target, string method, object arg = null)
        {
            var call = new PersistentCall { target = target, method = method };
            switch (arg)
            {
                case null: break;
                case Object o: call.kind = 1; call.objectArgument = o; break;
                case int i: call.kind = 2; call.intArgument = i; break;
                case float f: call.kind = 3; call.floatArgument = f; break;
                case string s: call.kind = 4; call.stringArgument = s; break;
                case bool b: call.kind = 5; call.boolArgument = b; break;
                default: throw new ArgumentException("Unsupported argument type " + arg.GetType());
            }
            m_PersistentCalls.Add(call);
        }

        public void Invoke()
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke();
            foreach (var listener in listeners.ToArray()) listener();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Color m_Color = Color.white;
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class Image : MonoBehaviour
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        /// <summary>Clamped to [0, 1].</summary>
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        /// <summary>Blank sprites have no pixel size: the RectTransform keeps its size.</summary>
        public void SetNativeSize() { }
    }

    public class Button : MonoBehaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        [SerializeField] bool m_Interactable = true;
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        /// <summary>A click (the host's) runs onClick only while this is true.</summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }
}

namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class EventSystem : MonoBehaviour
    {
        /// <summary>The last enabled EventSystem.</summary>
        public static EventSystem current { get; set; }

        /// <summary>For the host only: UI objects that cover the whole screen (a popup's backdrop); RaycastAll reports
        /// the active ones wherever the pointer is, and no other UI.</summary>
        public static readonly List<GameObject> HostCovers = new List<GameObject>();

        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var cover in HostCovers)
                if (cover && cover.activeInHierarchy) raycastResults.Add(new RaycastResult { gameObject = cover });
        }
    }
}
