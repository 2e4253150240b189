// Engine stand-in: a plain replacement for Unity's vectors, colliders and physics queries, sound settings,
// resources and PlayerPrefs. Colliders are axis-aligned; only boxes block rays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Plain replacements for Unity's math types, colliders, physics queries and other services.
    /// Unlike Unity, contact messages need no Rigidbody and fire for any touching pair of colliders
    /// on different objects, and wheel colliders are left out of both rays and contacts.
    /// </summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 left => new Vector3(-1f, 0f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 0f ? this / magnitude : zero;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    // Holds its Euler angles only: enough for the rotations the scripts set and read.
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion identity => new Quaternion();

        public static Quaternion LookRotation(Vector3 forward)
        {
            if (forward.magnitude == 0f) return identity;
            var d = forward.normalized;
            return new Quaternion { eulerAngles = new Vector3(Degrees(-MathF.Asin(d.y)), Degrees(MathF.Atan2(d.x, d.z)), 0f) };
        }

        static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static int seed
        {
            set => generator = new System.Random(value);
        }

        /// <summary>
        /// The result never reaches max here, since NextDouble stays below 1, unlike Unity's float
        /// Range, which can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size;

        internal float[] Min => Axes(transform.position + center - size / 2f);
        internal float[] Max => Axes(transform.position + center + size / 2f);
        internal static float[] Axes(Vector3 v) => new[] { v.x, v.y, v.z };
    }

    public class SphereCollider : Collider
    {
        public float radius;
    }

    public class WheelCollider : Collider
    {
        public Vector3 center;

        // A ray down from the wheel's center, as long as the wheel's reach (1 here), hits ground.
        public bool GetGroundHit(out WheelHit hit)
        {
            // The hit is left empty here, unlike Unity, which fills it with contact data.
            hit = new WheelHit();
            return Physics.Raycast(transform.position + center, Vector3.down, 1f, ~0);
        }
    }

    public struct WheelHit
    {
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public static class LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>();

        /// <summary>
        /// An unknown name is given a new layer from 8 upward here, unlike Unity, which returns -1.
        /// </summary>
        public static int NameToLayer(string name) => layers.TryGetValue(name, out var layer) ? layer : layers[name] = 8 + layers.Count;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Colliders() => GameObject.scene.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled && !(c is WheelCollider));

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float[] o = BoxCollider.Axes(origin), d = BoxCollider.Axes(direction);
            bool found = false;
            // Trigger colliders are always skipped here, unlike Unity, whose default settings let
            // rays hit triggers.
            foreach (var box in Colliders().OfType<BoxCollider>().Where(b => !b.isTrigger && (layerMask & 1 << b.gameObject.layer) != 0))
            {
                float[] min = box.Min, max = box.Max;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    if (d[i] == 0f)
                    {
                        if (o[i] < min[i] || o[i] > max[i]) far = -1f;
                        continue;
                    }
                    float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                // A ray that starts inside a box (near < 0) does not hit it.
                if (near < 0f || near > far || near > maxDistance) continue;
                maxDistance = near;
                hitInfo.point = origin + direction * near;
                found = true;
            }
            return found;
        }

        // Each pair that touches now and did not at the last step gets OnTriggerEnter or OnCollisionEnter.
        internal static void Contacts()
        {
            var all = Colliders().ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    if (all[i].gameObject != all[j].gameObject && Touch(all[i], all[j])) now.Add((all[i], all[j]));
                }
            }
            var entered = now.Except(touching).ToList();
            touching = now;
            foreach (var (a, b) in entered)
            {
                if (a.isTrigger || b.isTrigger)
                {
                    a.gameObject.Send("OnTriggerEnter", b);
                    b.gameObject.Send("OnTriggerEnter", a);
                }
                else
                {
                    a.gameObject.Send("OnCollisionEnter", new Collision { gameObject = b.gameObject });
                    b.gameObject.Send("OnCollisionEnter", new Collision { gameObject = a.gameObject });
                }
            }
        }

        static bool Touch(Collider a, Collider b)
        {
            const float slack = 0.001f;
            if (a is SphereCollider s)
            {
                var center = s.transform.position;
                if (b is SphereCollider t) return Vector3.Distance(center, t.transform.position) <= s.radius + t.radius + slack;
                float[] c = BoxCollider.Axes(center), min = ((BoxCollider)b).Min, max = ((BoxCollider)b).Max;
                return MathF.Sqrt(Enumerable.Range(0, 3).Sum(i => MathF.Pow(c[i] - Math.Clamp(c[i], min[i], max[i]), 2))) <= s.radius + slack;
            }
            if (b is SphereCollider) return Touch(b, a);
            float[] aMin = ((BoxCollider)a).Min, aMax = ((BoxCollider)a).Max, bMin = ((BoxCollider)b).Min, bMax = ((BoxCollider)b).Max;
            return Enumerable.Range(0, 3).All(i => aMin[i] <= bMax[i] + slack && bMin[i] <= aMax[i] + slack);
        }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    public class AudioSource : Behaviour
    {
        public bool mute;
    }

    // No camera is simulated: a renderer counts as seen while its object is active.
    public class Renderer : Component
    {
        public bool isVisible => gameObject.activeSelf;
    }

    public class TextAsset : Object
    {
        public string text;

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// The type argument is ignored and a TextAsset is always read from disk; a missing file
        /// throws here, unlike Unity, which returns null.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance) => new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt")));
    }

    // Kept in a file in the working directory, read at first use and written by Save.
    public static class PlayerPrefs
    {
        const string file = "PlayerPrefs.txt";
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values => values ??= File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key) => Values.TryGetValue(key, out var value) ? value : string.Empty;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save() => File.WriteAllLines(file, Values.Select(p => p.Key + "\t" + p.Value));
    }
}
