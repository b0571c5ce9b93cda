// A stand-in for Unity's engine API, not Unity itself: the plain value types, input, time, camera,
// colliders and other small parts that the game's scripts call. No rendering and no real physics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) => generator = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;
        /// <summary>
        /// The max is never returned here, because NextDouble stays below 1, while Unity's float
        /// Range can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    // Straight lines between the keys, and the end keys' values beyond them.
    public class AnimationCurve
    {
        Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>
        /// Unity gives Keyframe(time, value) zero tangents, so its curve eases in and out between
        /// keys instead of following these straight lines.
        /// </summary>
        public float Evaluate(float time)
        {
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
            return keys[keys.Length - 1].value;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Time
    {
        public static float deltaTime, time, timeScale = 1;
    }

    public enum KeyCode { Alpha1, Alpha2, Alpha3, Escape }

    // SimulateKeyUp and SimulateMouseButtonDown are the host's, not Unity API: they hold for the next frame.
    public static class Input
    {
        static HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static HashSet<int> buttonsDown = new HashSet<int>();
        public static Vector3 mousePosition;
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static void SimulateKeyUp(KeyCode key) => keysUp.Add(key);

        public static void SimulateMouseButtonDown(int button, Vector3 position)
        {
            buttonsDown.Add(button);
            mousePosition = position;
        }

        internal static void Clear()
        {
            keysUp.Clear();
            buttonsDown.Clear();
        }
    }

    public static class Application
    {
        public static event Action quitting;
        /// <summary>
        /// This only raises quitting; the host stops its loop on that event, while Unity also
        /// closes the player.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    // A top-down view, a screen pixel a world unit: screen point (x, y) lies over world (x, z).
    public class Camera : Behaviour
    {
        public static Camera main => Engine.Active<Camera>().FirstOrDefault(c => c.tag == "MainCamera");
        public Ray ScreenPointToRay(Vector3 pos) => new Ray(new Vector3(pos.x, transform.position.y, pos.y), new Vector3(0, -1, 0));
        public Vector3 WorldToScreenPoint(Vector3 position) => new Vector3(position.x, position.z, transform.position.y - position.y);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        // The camera's rays point straight down, so a ray enters a box through its top.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = -1)
        {
            hitInfo = default;
            bool hit = false;
            foreach (var box in Engine.Active<BoxCollider>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0))
            {
                Vector3 o = ray.origin, p = box.transform.position, half = box.size * 0.5f;
                float distance = o.y - (p.y + half.y);
                if (Math.Abs(o.x - p.x) <= half.x && Math.Abs(o.z - p.z) <= half.z && distance >= 0 && distance <= maxDistance)
                {
                    maxDistance = distance;
                    hit = true;
                    hitInfo.point = new Vector3(o.x, o.y - distance, o.z);
                }
            }
            return hit;
        }
    }

    public class Collider : Behaviour
    {
        public bool isTrigger;
    }

    // A box centred on the object's position.
    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);

        /// <summary>
        /// Sizes are used as given, while Unity would scale a box by its transform's scale.
        /// </summary>
        internal bool Overlaps(BoxCollider other)
        {
            Vector3 d = transform.position - other.transform.position, reach = (size + other.size) * 0.5f;
            return Math.Abs(d.x) < reach.x && Math.Abs(d.y) < reach.y && Math.Abs(d.z) < reach.z;
        }
    }

    public class Rigidbody : Component { }

    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) => bools[name] = value;
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Debug.Log(gameObject.name + " plays " + clip.name);
    }

    public class HideInInspector : Attribute { }

    public class SerializeField : Attribute { }
}
