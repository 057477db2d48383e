// Stand-in for the rest of the Unity engine the game's scripts call: it keeps what is set and draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine {
    public static class Time {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; internal set; }
    }

    /// <summary>
    /// Unity also has Ended and Canceled phases; here a touch can only begin, move or stay.
    /// </summary>
    public enum TouchPhase { Began, Moved, Stationary }

    public struct Touch {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    // Set by the host each frame.
    public static class Input {
        public static Touch[] touches { get; set; } = new Touch[0];
        public static bool mouseButtonDown { get; set; }
        public static int touchCount { get { return touches.Length; } }

        public static bool GetMouseButtonDown(int button) {
            return button == 0 && mouseButtonDown;
        }
    }

    public static class Screen {
        /// <summary>
        /// The width is 1280 unless set, where Unity reports the real screen's width.
        /// </summary>
        public static int width { get; set; } = 1280;
    }

    public static class Application {
        public static string persistentDataPath { get; set; }

        public static void Quit() {
            Host.quit = true;
        }

        public static void LoadLevel(string name) {
            Host.pendingLevel = name;
        }
    }

    /// <summary>
    /// This stub keeps only integers, in memory for one run, unlike Unity, which also stores floats
    /// and strings and keeps them between runs.
    /// </summary>
    public static class PlayerPrefs {
        static Dictionary<string, int> _ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) {
            return _ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value) {
            _ints[key] = value;
        }

        public static bool HasKey(string key) {
            return _ints.ContainsKey(key);
        }
    }

    public class WaitForSeconds {
        public float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public class RequireComponent : Attribute {
        public RequireComponent(Type type) { }
    }

    public enum PlayMode { StopAll }
    public enum QueueMode { CompleteOthers }

    public class AnimationState {
        public float length, time, speed = 1f;
        public bool playing;
        public float normalizedTime { get { return time / length; } set { time = value * length; } }
    }

    // Legacy animation: a state plays for its length at its speed, then stops.
    public class Animation : Component {
        Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
        List<string> _queue = new List<string>();

        public AnimationState this[string name] { get { return _states[name]; } }

        public void AddState(string name, float length) {
            _states[name] = new AnimationState { length = length };
        }

        public bool IsPlaying(string name) {
            return _states[name].playing;
        }

        public void Play(string name, PlayMode mode) {
            foreach (var state in _states.Values)
                state.playing = false;
            _queue.Clear();
            _states[name].playing = true;
        }

        public void PlayQueued(string name, QueueMode queue, PlayMode mode) {
            _queue.Add(name);
        }

        internal void Advance(float deltaTime) {
            foreach (var state in _states.Values.Where(s => s.playing)) {
                state.time += deltaTime * state.speed;
                if (state.speed >= 0f ? state.time >= state.length : state.time <= 0f) {
                    state.playing = false;
                    state.time = 0f;
                }
            }
            if (_queue.Count > 0 && !_states.Values.Any(s => s.playing)) {
                _states[_queue[0]].playing = true;
                _queue.RemoveAt(0);
            }
        }
    }

    public enum AvatarIKGoal { LeftHand, RightHand }

    public class Animator : Component {
        public string state;
        public Dictionary<AvatarIKGoal, Vector3> ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
        public Dictionary<AvatarIKGoal, Quaternion> ikRotations = new Dictionary<AvatarIKGoal, Quaternion>();
        public Dictionary<AvatarIKGoal, float> ikPositionWeights = new Dictionary<AvatarIKGoal, float>();
        public Dictionary<AvatarIKGoal, float> ikRotationWeights = new Dictionary<AvatarIKGoal, float>();
        public Vector3 lookAtPosition;
        public float lookAtWeight;

        public void Play(string stateName) { state = stateName; }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 position) { ikPositions[goal] = position; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion rotation) { ikRotations[goal] = rotation; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float weight) { ikPositionWeights[goal] = weight; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float weight) { ikRotationWeights[goal] = weight; }
        public void SetLookAtPosition(Vector3 position) { lookAtPosition = position; }
        public void SetLookAtWeight(float weight) { lookAtWeight = weight; }
    }

    public class AudioClip : Object { }

    public class AudioSource : Component {
        public AudioClip clip;
        public float time;
        public bool isPlaying;

        /// <summary>
        /// No sound plays, and isPlaying stays true until Stop, unlike Unity, where it turns false
        /// when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Camera : Component {
        public float fieldOfView = 60f, aspect = 16f / 9f, orthographicSize = 5f;
    }

    public enum ForceMode { Impulse }

    public class Rigidbody : Component {
        public bool isKinematic;
        public Vector3 velocity;

        // An impulse on a body of unit mass.
        public void AddForce(Vector3 force, ForceMode mode) {
            velocity += force;
        }
    }

    public class Joint : Component {
        public Rigidbody connectedBody;
    }

    public class FixedJoint : Joint { }

    public class ParticleSystem : Component {
        public bool isPlaying;

        public void Play(bool withChildren = true) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public static class Social {
        public static ISocialPlatform Active { get; set; }
        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void ReportScore(long score, string board, Action<bool> callback) {
            Active.ReportScore(score, board, callback);
        }

        public static void ReportProgress(string achievementId, double progress, Action<bool> callback) {
            Active.ReportProgress(achievementId, progress, callback);
        }
    }
}

namespace UnityEngine.SocialPlatforms {
    public interface ILocalUser {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementId, double progress, Action<bool> callback);
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine.UI {
    public class Text : Component {
        public string text;
    }
}
