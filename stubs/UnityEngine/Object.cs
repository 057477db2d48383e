// Stand-in for the Unity engine's objects: not Unity, just what the game's scripts and the example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;

        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull == bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public static implicit operator bool(Object o) {
            return o != null;
        }

        public static void Destroy(Object o) {
            Host.destroying.Add(o);
        }

        public static T[] FindObjectsOfType<T>() where T : Component {
            return Host.objects.Where(g => g.live).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        // Copies the original's GameObject and children; fields pointing into the original point into the copy.
        public static T Instantiate<T>(T original) where T : Object {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original as GameObject ?? ((Component)(Object)original).gameObject, null, map);
            foreach (var component in map.Values.OfType<Component>())
                Remap(component, map);
            Host.Awaken(copy);
            return (T)map[original];
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map) {
            // Every copy keeps the original's name in this stub, while Unity adds "(Clone)" to the
            // name of the root copy.
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components.Where(c => !(c is Transform))) {
                // MemberwiseClone copies every field, private and unserialized ones included;
                // Unity clones only serialized fields and gives the others the values a new
                // instance starts with.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (var child in original.transform.children)
                Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        static void Remap(Component component, Dictionary<Object, Object> map) {
            for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType) {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    object value = field.GetValue(component);
                    if (value is Object o && map.ContainsKey(o)) {
                        field.SetValue(component, map[o]);
                    }
                    else if (value is Object[] array) {
                        var copy = (Object[])array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy[i] is Object e && map.ContainsKey(e))
                                copy[i] = map[e];
                        field.SetValue(component, copy);
                    }
                }
            }
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        internal bool live { get { return !destroyed && gameObject.live; } }

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>() where T : Component {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Coroutine {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float until;
        internal int frame;

        // Runs to the next yield; false when the routine has ended.
        internal bool Step() {
            frame = Host.frame;
            if (!routine.MoveNext())
                return false;
            var wait = routine.Current as WaitForSeconds;
            // Any yield other than WaitForSeconds, including a yielded Coroutine, sets no wait
            // here, whereas Unity waits for a yielded coroutine to finish.
            until = wait == null ? 0f : Time.time + wait.seconds;
            return true;
        }
    }

    public class MonoBehaviour : Component {
        static Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) {
            var coroutine = new Coroutine { owner = this, routine = routine };
            if (live && coroutine.Step())
                Host.coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines() {
            Host.coroutines.RemoveAll(c => c.owner == this);
        }

        internal void Send(string message) {
            var key = (GetType(), message);
            if (!_messages.TryGetValue(key, out MethodInfo method))
                _messages[key] = method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(this, null);
        }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        internal bool inScene = true;
        bool _active = true;

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Host.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        internal bool live { get { return !destroyed && inScene && activeInHierarchy; } }

        public void SetActive(bool value) {
            _active = value;
            if (value)
                Host.Awaken(this);
            else
                Host.coroutines.RemoveAll(c => !c.owner.live);
        }

        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            components.Add(component);
            Host.Awaken(this);
            return component;
        }

        public T GetComponent<T>() where T : Component {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() where T : Component {
            return Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        internal List<GameObject> Tree() {
            var tree = new List<GameObject> { this };
            foreach (var child in transform.children)
                tree.AddRange(child.gameObject.Tree());
            return tree;
        }
    }

    public class Transform : Component {
        Transform _parent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        // Setting the parent keeps the world position and rotation.
        public Transform parent {
            get { return _parent; }
            // Reparenting leaves localScale unchanged in this stub, while Unity also adjusts it to
            // keep the world scale.
            set {
                Vector3 p = position;
                Quaternion r = rotation;
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 position {
            // World position here ignores the parents' localScale, which Unity also applies.
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition; }
            set { localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position); }
        }

        public Quaternion rotation {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        /// <summary>
        /// right and forward can only be set in this stub; in Unity both can also be read.
        /// </summary>
        public Vector3 right { set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 forward { set { rotation = Quaternion.LookRotation(value); } }
    }
}
