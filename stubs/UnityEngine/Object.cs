// Stand-in for the Unity engine (UnityEngine), not Unity itself: the types and members that StarTaker's scripts call,
// with Unity's meaning kept plain, and the few that the host and the tests use to drive it. No renderer, no sound.
// This file: objects, components, transforms and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string m_name;
        internal bool m_destroyed; // Destroy was called: gone from Find, the frame and physics
        internal bool m_gone; // the frame of that call has ended: compares equal to null, as in Unity

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public static void Destroy(Object obj)
        {
            if (obj != null && !obj.m_destroyed)
            {
                Engine.Destroy(obj);
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            var aIsNull = (object)a == null || a.m_gone;
            var bIsNull = (object)b == null || b.m_gone;
            return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object obj ? this == obj : other == null && this == null;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            m_components.Add(transform);
            Engine.s_objects.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }

        public bool activeInHierarchy
        {
            get { return m_activeSelf && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public static GameObject Find(string name)
        {
            // The whole name is compared, unlike Unity, which also treats a name with slashes as a
            // path down the hierarchy.
            return Engine.s_objects.FirstOrDefault(obj => obj.name == name && obj.activeInHierarchy);
        }

        /// <summary>Made through the parameterless constructor, private ones included, or without one where a class has none.</summary>
        public T AddComponent<T>() where T : Component
        {
            var constructor = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            var component = (T)(constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(typeof(T)));
            component.gameObject = this;
            m_components.Add(component);
            if (activeInHierarchy)
            {
                Engine.Awake(this);
            }

            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return m_components.OfType<T>().FirstOrDefault(component => !component.m_destroyed);
        }

        public void SetActive(bool value)
        {
            m_activeSelf = value;
            if (activeInHierarchy)
            {
                Engine.Awake(this);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();

        /// <summary>Kept as the world position.</summary>
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Transform parent { get; private set; }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.m_children.Remove(this);
            if (!worldPositionStays && parent != null)
            {
                // The parent's scale is not applied to the local position here, as Unity would
                // apply it.
                position = parent.position + position;
            }

            this.parent = parent;
            parent?.m_children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        private bool m_disabled;

        public bool enabled
        {
            get { return !m_disabled; }
            set { m_disabled = !value; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal List<Coroutine> m_coroutines;

        /// <summary>Runs the routine to its first yield at once, then on in the frames that follow.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            (m_coroutines ??= new List<Coroutine>()).Add(coroutine);
            coroutine.Step(this);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            m_coroutines?.Remove(coroutine);
        }
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator m_routine;
        private double m_resumeTime;

        internal Coroutine(IEnumerator routine)
        {
            m_routine = routine;
        }

        internal void Step(MonoBehaviour owner)
        {
            if (Engine.RealTime < m_resumeTime)
            {
                return;
            }

            if (!m_routine.MoveNext())
            {
                owner.m_coroutines.Remove(this);
                return;
            }

            // Only WaitForSecondsRealtime delays the routine; any other yielded value, a nested
            // Coroutine included, resumes it at the next step, unlike Unity, which waits for a
            // nested coroutine to finish.
            var wait = m_routine.Current as WaitForSecondsRealtime;
            m_resumeTime = wait == null ? 0 : Engine.RealTime + wait.m_seconds;
        }
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float m_seconds;

        public WaitForSecondsRealtime(float time)
        {
            m_seconds = time;
        }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>
    /// Unity's Assert has methods such as IsTrue and AreEqual; none are defined here.
    /// </summary>
    public static class Assert
    {
    }
}
