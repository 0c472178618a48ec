/*
 * A plain stand-in for the Unity engine (UnityEngine), which no registry here serves. It holds only
 * the members that the plugin calls: plain values, a 1920x1080 screen, a scene of live GameObjects
 * whose destroyed objects compare equal to null, RectTransforms that hold what is set on them, and
 * MonoBehaviours with Awake, Update and real-time coroutines. Nothing is rendered. Engine.RunFrame
 * is the stand-in's own call, with which a host runs one frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);

        /// <summary>
        /// The plugin prints positions and sizes into its log lines.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1})", x, y);
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    /// <summary>
    /// A fixed 1920x1080 display, since nothing here has a real one.
    /// </summary>
    public static class Screen
    {
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static int height => currentResolution.height;
    }

    public static class ColorUtility
    {
        /// <summary>
        /// Reads "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA"; a single digit stands for itself
        /// twice, so "#F00" is "#FF0000". Anything else returns false.
        /// </summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default(Color);
            string digits = htmlString != null && htmlString.StartsWith("#") ? htmlString.Substring(1) : "";
            int width = digits.Length == 3 || digits.Length == 4 ? 1 : digits.Length == 6 || digits.Length == 8 ? 2 : 0;
            if (width == 0)
            {
                return false;
            }
            float[] channels = { 1f, 1f, 1f, 1f };
            for (int i = 0; i < digits.Length / width; i++)
            {
                string channel = digits.Substring(i * width, width);
                if (!int.TryParse(width == 1 ? channel + channel : channel, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int value))
                {
                    return false;
                }
                channels[i] = value / 255f;
            }
            color = new Color(channels[0], channels[1], channels[2], channels[3]);
            return true;
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
    }

    /// <summary>
    /// The base of everything in the scene. As in Unity, a destroyed object compares equal to
    /// null, which the plugin relies on to drop boxes and to remake its canvas.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        /// <summary>
        /// Takes a GameObject, its components and all its children out of the scene at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject && !gameObject.destroyed)
            {
                gameObject.transform.SetParent(null, false);
                gameObject.Remove();
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// No scene is ever unloaded here, so every object is kept already.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aGone = a is null || a.destroyed;
            bool bGone = b is null || b.destroyed;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object obj && this == obj;

        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Every GameObject made and not yet destroyed, in creation order.
        /// </summary>
        internal static readonly List<GameObject> live = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        public string name;

        public Transform transform => (Transform)components[0];

        /// <summary>
        /// As in Unity, the object starts with a Transform, which is a RectTransform when that is
        /// among the given types; each other type is then added as a component.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            live.Add(this);
            Attach(new Transform());
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public static GameObject Find(string name) => live.Find(gameObject => gameObject.name == name);

        public T GetComponent<T>() where T : Component => (T)components.Find(component => component is T);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// A RectTransform, or a Canvas, which needs one, turns the Transform into a RectTransform
        /// that keeps its parent and children; a Canvas's covers the screen. A MonoBehaviour gets
        /// its Awake at once, as the engine calls it on adding.
        /// </summary>
        private Component AddComponent(Type type)
        {
            if ((type == typeof(RectTransform) || type == typeof(Canvas)) && !(transform is RectTransform))
            {
                RectTransform rect = new RectTransform();
                Transform parent = transform.parent;
                transform.SetParent(null, false);
                rect.children.AddRange(transform.children);
                rect.children.ForEach(child => child.parent = rect);
                components[0] = rect;
                rect.gameObject = this;
                rect.SetParent(parent, false);
                if (type == typeof(RectTransform))
                {
                    return rect;
                }
            }
            else if (type == typeof(RectTransform))
            {
                return transform;
            }
            Component component = Attach((Component)Activator.CreateInstance(type));
            if (component is Canvas)
            {
                ((RectTransform)transform).sizeDelta = new Vector2(Screen.currentResolution.width, Screen.height);
            }
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal void Remove()
        {
            destroyed = true;
            live.Remove(this);
            components.ForEach(component => component.destroyed = true);
            transform.children.ForEach(child => child.gameObject.Remove());
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Nothing here has a world position, so worldPositionStays changes nothing.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    /// <summary>
    /// Holds what is set on it; Unity's layout between these values is not reproduced.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The rect is taken as a screen space overlay canvas's: it covers the screen from its
        /// lower left corner, so the local point is the screen point less the pivot's place on it.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(screenPoint.x - rect.sizeDelta.x * rect.pivot.x, screenPoint.y - rect.sizeDelta.y * rect.pivot.y);
            return true;
        }
    }

    /// <summary>
    /// Only ever passed as null, as a screen space overlay canvas needs no camera.
    /// </summary>
    public class Camera : Component
    {
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public class Canvas : Component
    {
        public RenderMode renderMode;
        public bool overrideSorting;
        public int sortingOrder;
        public float scaleFactor = 1f;
    }

    public class CanvasRenderer : Component
    {
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public class MonoBehaviour : Component
    {
        private class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public double resumeAt;
            public int frame;
        }

        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static int frame;
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// Runs the routine to its first yield; Engine.RunFrame resumes it once its wait is over.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Step(new Coroutine { owner = this, routine = routine });
        }

        private static void Step(Coroutine coroutine)
        {
            if (coroutine.routine.MoveNext())
            {
                float wait = (coroutine.routine.Current as WaitForSecondsRealtime)?.seconds ?? 0f;
                coroutine.resumeAt = clock.Elapsed.TotalSeconds + wait;
                coroutine.frame = frame;
                coroutines.Add(coroutine);
            }
        }

        /// <summary>
        /// Resumes each routine whose wait is over, at the earliest in the frame after it yielded;
        /// as in Unity, those of a destroyed behaviour are dropped.
        /// </summary>
        internal static void ResumeCoroutines()
        {
            double now = clock.Elapsed.TotalSeconds;
            foreach (Coroutine coroutine in coroutines.FindAll(due => (due.resumeAt <= now && due.frame < frame) || due.owner == null))
            {
                coroutines.Remove(coroutine);
                if (coroutine.owner != null)
                {
                    Step(coroutine);
                }
            }
            frame++;
        }

        /// <summary>
        /// Awake and Update are private in a plugin, so the engine finds them by name.
        /// </summary>
        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    /// <summary>
    /// The stand-in's own call for a host: one frame is Update on each live MonoBehaviour, then
    /// each coroutine whose wait is over.
    /// </summary>
    public static class Engine
    {
        public static void RunFrame()
        {
            foreach (GameObject gameObject in GameObject.live.ToArray())
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour != null)
                    {
                        behaviour.Call("Update");
                    }
                }
            }
            MonoBehaviour.ResumeCoroutines();
        }
    }
}
