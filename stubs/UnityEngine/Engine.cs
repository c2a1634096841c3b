// A plain stand-in for the Unity engine (not Unity): objects, components, coroutines and a frame loop
// for the host, written from what the launcher calls so that its code runs outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        /// The routine runs to its first yield at once, then once a frame in Engine.Run.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutine.Step();
            if (!coroutine.done)
            {
                Engine.coroutines.Add(coroutine);
            }
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator routine;
        private Coroutine waitFor;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        /// A yielded coroutine is waited for until it ends; any other yielded value waits one frame.
        internal void Step()
        {
            if (waitFor != null && !waitFor.done)
            {
                return;
            }
            done = !routine.MoveNext();
            waitFor = done ? null : routine.Current as Coroutine;
        }
    }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> all = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// The renderer's stand-in: a change is drawn as a console line.
        public void SetActive(bool value)
        {
            if (value != activeSelf)
            {
                activeSelf = value;
                Console.WriteLine(name + (value ? " shown" : " hidden"));
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// Awake runs at once, Start before the next frame.
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            Engine.Call(component, "Awake");
            if (Engine.Method(component, "Start") != null)
            {
                Engine.starts.Add(component);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return (T)component;
                }
            }
            return null;
        }

        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
            {
                Engine.Call(component, methodName);
            }
        }

        /// The first active object of that name, else null.
        public static GameObject Find(string name)
        {
            return all.Find(go => go.name == name && go.activeInHierarchy);
        }
    }

    public sealed class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform parent)
        {
            if (this.parent != null)
            {
                this.parent.children.Remove(this);
            }
            this.parent = parent;
            parent.children.Add(this);
        }

        /// A child by its path of names, such as "a/b/c"; null when there is none.
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string name in path.Split('/'))
            {
                found = found.children.Find(child => child.gameObject.name == name);
                if (found == null)
                {
                    return null;
                }
            }
            return found;
        }
    }

    /// The host's frame loop: a stand-in's own, not a Unity API.
    public static class Engine
    {
        internal static readonly List<Component> starts = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<string> clicks = new List<string>();

        /// Queues a click on the object of that name; it is sent as OnClick once that object is active.
        public static void Click(string objectName)
        {
            lock (clicks)
            {
                clicks.Add(objectName);
            }
        }

        /// Runs frames, paced at Application.targetFrameRate, until no Start is pending and no coroutine is left.
        public static void Run()
        {
            while (starts.Count > 0 || coroutines.Count > 0)
            {
                foreach (Component component in starts.ToArray())
                {
                    starts.Remove(component);
                    IEnumerator routine = Call(component, "Start") as IEnumerator;
                    if (routine != null)
                    {
                        ((MonoBehaviour)component).StartCoroutine(routine);
                    }
                }
                foreach (Coroutine coroutine in coroutines.ToArray())
                {
                    coroutine.Step();
                }
                coroutines.RemoveAll(coroutine => coroutine.done);
                lock (clicks)
                {
                    clicks.RemoveAll(SendClick);
                }
                if (Application.targetFrameRate > 0)
                {
                    Thread.Sleep(1000 / Application.targetFrameRate);
                }
            }
        }

        private static bool SendClick(string objectName)
        {
            GameObject target = GameObject.Find(objectName);
            if (target)
            {
                target.SendMessage("OnClick");
            }
            return target;
        }

        internal static MethodInfo Method(Component target, string name)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        }

        internal static object Call(Component target, string name)
        {
            MethodInfo method = Method(target, name);
            return method == null ? null : method.Invoke(target, null);
        }
    }
}
