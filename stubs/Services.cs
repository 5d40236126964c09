// Stand-in for Unity's engine services (UnityEngine): Time, Input, Cursor, Application, PlayerPrefs (kept in
// PlayerPrefs.txt in the working directory), Resources, and the plain components ParticleSystem, AudioSource,
// Canvas and Camera. Nothing is drawn or heard; each keeps the state the scripts set and read.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        internal static float frameDelta;
        internal static bool inFixedStep;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float time => (float)now;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
    }

    public enum KeyCode { A, D, S, W, R, Space, Escape, LeftShift, LeftControl, Mouse0 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Application
    {
        public static void Quit() => Host.QuitRequested = true;
    }

    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values => values ??= File.Exists(FileName)
            ? File.ReadAllLines(FileName).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        public static void DeleteAll() => Values.Clear();
        /// <summary>
        /// Values reach the file only through this call, whereas Unity also writes them when the
        /// application quits.
        /// </summary>
        public static void Save() => File.WriteAllLines(FileName, Values.Select(p => p.Key + "\t" + p.Value));
    }

    public static class Resources
    {
        /// <summary>
        /// Only whole GameObjects come back, so asking for a component type gives null here, while
        /// Unity returns that component from the prefab's root.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Host.resources.TryGetValue(path, out GameObject g) ? g as T : null;
    }

    public class ParticleSystem : Component
    {
        [SerializeField] float speed = 1f;
        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(this);
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        // Копия модуля меняет саму систему, как в Unity
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float simulationSpeed { get => system.speed; set => system.speed = value; }
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        public float spatialBlend;
        public float volume = 1f;
        public List<AudioClip> played { get; } = new List<AudioClip>();
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => played.Add(clip);
    }

    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
    }
}
