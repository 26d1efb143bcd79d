// Stand-in for Unity with its UI and TextMeshPro. Messages go by reflection; objects start inactive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>
        /// Acts at once and takes only a GameObject, leaving its children alive. Unity defers
        /// destruction to the end of the frame, accepts components too, and destroys children with
        /// their parent.
        /// </summary>
        public static void Destroy(Object o)
        {
            var g = (GameObject)o;
            GameObject.all.Remove(g);
            g.destroyed = true;
            g.parts.ForEach(c => c.Send("OnDestroy"));
            g.parts.ForEach(c => c.destroyed = true);
        }

        // Copies serialized fields, pointing those into the prefab at the copy.
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            // Keeps the original's name, where Unity appends (Clone).
            var (copy, parts) = (new GameObject(original.gameObject.name), original.gameObject.parts);
            copy.transform.parent = parent;
            parts.ForEach(p => copy.Add((Component)Activator.CreateInstance(p.GetType())));
            foreach (var p in parts)
                foreach (var f in p.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SerializeField))))
                    f.SetValue(copy.parts[parts.IndexOf(p)], f.GetValue(p) is Component r && parts.Contains(r) ? copy.parts[parts.IndexOf(r)] : f.GetValue(p));
            // Always activated here; Unity gives the copy the original's active state.
            copy.SetActive(true);
            return (T)copy.parts[parts.IndexOf(original)];
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
            GameObject.all.Where(g => includeInactive || g.activeSelf).SelectMany(g => g.parts.Append<Object>(g)).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal bool awoken;

        internal void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<Component> pending = new();

        public static void NextFrame()
        {
            pending.RemoveAll(c => !c);
            foreach (var c in pending.ToList().Where(c => c.gameObject.activeSelf))
            {
                pending.Remove(c);
                c.Send("Start");
            }
        }
    }

    public sealed class Transform : Component { public Transform parent; }
    public sealed class Canvas : Component { public Camera worldCamera; }

    public sealed class Camera : Component
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> parts = new();
        public string tag;
        public bool activeSelf { get; private set; }
        public Transform transform { get; }

        public GameObject(string name) { this.name = name; transform = new Transform { gameObject = this }; all.Add(this); }

        internal T Add<T>(T c) where T : Component { c.gameObject = this; parts.Add(c); return c; }

        public T AddComponent<T>() where T : Component, new() => Add(new T());
        public T GetComponent<T>() => parts.OfType<T>().FirstOrDefault();
        public static GameObject Find(string name) => FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name);

        // Awake once, then OnEnable unless Awake deactivated the object.
        public void SetActive(bool value)
        {
            // Deactivation sends nothing here, where Unity sends OnDisable to enabled behaviours.
            if (activeSelf == value || !(activeSelf = value))
                return;
            foreach (var c in parts.ToList())
            {
                if (!c.awoken)
                {
                    c.awoken = true;
                    c.Send("Awake");
                    MonoBehaviour.pending.Add(c);
                    if (!activeSelf)
                        return;
                }
                c.Send("OnEnable");
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
        public static Color yellow => new(1f, 0.92f, 0.016f, 1f);
        public static Color red => new(1f, 0f, 0f, 1f);
        /// <summary>
        /// Unity prints each channel with three decimals, as RGBA(1.000, 0.920, 0.016, 1.000).
        /// </summary>
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public static class Debug { public static void Log(object message) => Console.WriteLine(message); }
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class SerializeField : Attribute { }
    public sealed class SpaceAttribute : Attribute { }
}

namespace UnityEngine.Events
{
    public class UnityEvent { private Action _calls; public void AddListener(Action call) => _calls += call; public void Invoke() => _calls?.Invoke(); }
    public class UnityEvent<T> { private Action<T> _calls; public void AddListener(Action<T> call) => _calls += call; public void Invoke(T arg) => _calls?.Invoke(arg); }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDestroy() { }
    }
}

namespace UnityEngine.UI
{
    public sealed class Button : Component
    {
        public UnityEvent onClick = new();
        public bool interactable = true;

        // The event system's click.
        public void Click() { if (gameObject.activeSelf && interactable) onClick.Invoke(); }
    }
}

namespace TMPro
{
    public sealed class TMP_Text : Component { public string text; public Color color; }

    public sealed class TMP_InputField : Component
    {
        private string _text = "";
        public UnityEvent<string> onValueChanged = new();
        public string text { get => _text; set { if (_text != value) onValueChanged.Invoke(_text = value); } }
    }
}
