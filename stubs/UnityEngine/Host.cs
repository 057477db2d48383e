// Not a Unity type: the host's side of the engine stand-in, which loads scenes and runs frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public static class Host {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> destroying = new List<Object>();
        internal static string pendingLevel;
        static Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static bool _loading;

        internal static int frame { get; private set; }
        public static bool quit { get; internal set; }

        public static void RegisterScene(string name, Action build) {
            _scenes[name] = build;
        }

        // A prefab is kept out of the scene: it never runs, only its copies do.
        public static void Prefab(GameObject root) {
            foreach (var g in root.Tree()) {
                g.inScene = false;
                objects.Remove(g);
            }
        }

        // Destroys the scene and builds it anew; Awake runs once every object is built.
        public static void LoadScene(string name) {
            foreach (var g in objects.ToArray())
                Tear(g);
            coroutines.Clear();
            destroying.Clear();
            _loading = true;
            _scenes[name]();
            _loading = false;
            foreach (var g in objects.Where(g => g.transform.parent == null).ToArray())
                Awaken(g);
        }

        /// <summary>
        /// No physics step runs in a frame. Unlike Unity, nothing here integrates a Rigidbody's
        /// velocity or applies gravity to it.
        /// </summary>
        public static void Frame(float seconds) {
            frame++;
            // Real time advances by the frame's seconds, not by the wall clock as in Unity, so the
            // printed times depend only on the commands.
            Time.realtimeSinceStartup += seconds;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (var b in Behaviours().Where(b => !b.started)) {
                if (b.live) {
                    b.started = true;
                    b.Send("Start");
                }
            }
            Send("Update");
            foreach (var c in coroutines.ToArray())
                if (coroutines.Contains(c) && c.frame != frame && Time.time >= c.until && !c.Step())
                    coroutines.Remove(c);
            Send("OnAnimatorIK");
            Send("LateUpdate");
            foreach (var a in Object.FindObjectsOfType<Animation>())
                a.Advance(Time.deltaTime);
            foreach (var o in destroying.ToArray())
                Tear(o);
            destroying.Clear();
            coroutines.RemoveAll(c => !c.owner.live);
            if (pendingLevel != null) {
                string level = pendingLevel;
                pendingLevel = null;
                LoadScene(level);
            }
        }

        static MonoBehaviour[] Behaviours() {
            return objects.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
        }

        static void Send(string message) {
            foreach (var b in Behaviours())
                if (b.started && b.live)
                    b.Send(message);
        }

        internal static void Awaken(GameObject root) {
            if (_loading)
                return;
            foreach (var b in root.Tree().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList()) {
                if (!b.awoken && b.live) {
                    b.awoken = true;
                    b.Send("Awake");
                }
            }
        }

        static void Tear(Object o) {
            if (o.destroyed)
                return;
            if (o is GameObject g) {
                foreach (var child in g.Tree()) {
                    foreach (var c in child.components.ToArray())
                        Tear(c);
                    child.destroyed = true;
                    objects.Remove(child);
                }
                g.transform.parent?.children.Remove(g.transform);
                return;
            }
            var component = (Component)o;
            if (component is MonoBehaviour b && b.awoken)
                b.Send("OnDestroy");
            component.destroyed = true;
            component.gameObject.components.Remove(component);
        }
    }
}
