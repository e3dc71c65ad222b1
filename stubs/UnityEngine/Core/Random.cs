// Stand-in for the Unity engine (UnityEngine): seedable Random, LayerMask with a layer-name table, Gizmos, attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Random
    {
        static readonly object s_lock = new object();
        static int s_seed = Environment.TickCount;
        static System.Random s_rng = new System.Random(s_seed);
        public static void InitState(int seed) { lock (s_lock) { s_seed = seed; s_rng = new System.Random(seed); } }
        public static int seed { get => s_seed; set => InitState(value); }
        /// <summary>
        /// Uses NextDouble, so 1 is never returned, unlike Unity, whose value includes both 0 and
        /// 1.
        /// </summary>
        public static float value { get { lock (s_lock) return (float)s_rng.NextDouble(); } }
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) { if (min >= max) return min; lock (s_lock) return s_rng.Next(min, max); }
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.x * v.x + v.y * v.y + v.z * v.z <= 1f) return v;
                }
            }
        }
    }

    public struct LayerMask
    {
        static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
        // The project's layer table isn't available: a name gets the next free user layer when first asked for.
        public static int NameToLayer(string layerName)
        {
            lock (s_names)
            {
                int i = s_names.IndexOf(layerName);
                if (i >= 0) return i;
                if (s_names.Count >= 32) return -1;
                s_names.Add(layerName);
                return s_names.Count - 1;
            }
        }
        public static string LayerToName(int layer) { lock (s_names) return layer >= 0 && layer < s_names.Count ? s_names[layer] ?? "" : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public static class Gizmos
    {
        public static Color color;
        public static Matrix4x4 matrix;
        /// <summary>
        /// Every draw call is an empty body and draws nothing, unlike Unity, which draws in the
        /// Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    /// <summary>
    /// Only the one-type constructor exists here, while Unity's also takes two or three types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; } }
}
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)] public sealed class SerializeField : System.Attribute { }
}
