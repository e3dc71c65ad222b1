// Stand-in for the Unity engine (UnityEngine): Instantiate's copy of an object tree and its components' serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool placed, Vector3 pos, Quaternion rot, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.m_gameObject;
            // Any other object is copied with MemberwiseClone, so its list, array and class fields
            // stay shared with the original, where Unity's Instantiate duplicates the serialized
            // data.
            if (src == null) { Object copy = original.CloneShallow(); copy.m_name = original.m_name + "(Clone)"; return copy; }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(src, map, parent == null ? SceneManagement.SceneManager.TargetScene : null);
            root.m_name = src.m_name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component sc) CopyFields(sc, kv.Value, sc.GetType(), map, 0);
            Transform rt = root.m_transform, st = src.m_transform;
            if (parent != null) { rt.m_parent = parent; parent.m_children.Add(rt); }
            if (placed) { rt.position = pos; rt.rotation = rot; }
            else if (parent == null || worldStays)
            {
                rt.position = st.position; rt.rotation = st.rotation;
                if (parent == null) rt.m_localScale = st.lossyScale;
            }
            Awaken(root);
            return map[original] as Object ?? root;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, SceneManagement.SceneData scene)
        {
            var go = new GameObject(src.m_name, src.m_transform is RectTransform ? new[] { typeof(RectTransform) } : null, scene)
            { tag = src.tag, layer = src.layer, m_activeSelf = src.m_activeSelf };
            map[src] = go;
            Transform s = src.m_transform, t = go.m_transform;
            t.m_localPosition = s.m_localPosition; t.m_localRotation = s.m_localRotation; t.m_localScale = s.m_localScale;
            map[s] = t;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in s.m_children)
            {
                GameObject cg = CopyTree(child.m_gameObject, map, null);
                cg.m_transform.m_parent = t;
                t.m_children.Add(cg.m_transform);
            }
            return go;
        }

        static void Awaken(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_components.ToArray()) if (!c.m_destroyed) Lifecycle.Awaken(c);
            foreach (Transform t in go.m_transform.m_children.ToArray()) Awaken(t.m_gameObject);
        }

        // Unity's rule: public or [SerializeField] instance fields, not readonly or [NonSerialized], of a serializable type.
        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            for (; type != null && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType)) continue;
                    f.SetValue(dst, Convert(f.GetValue(src), f.FieldType, map, depth));
                }
        }

        static bool Serializable(Type t)
        {
            // Every struct counts as serializable here, where Unity takes only its own built-in
            // structs and those marked [Serializable].
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        static object Convert(object v, Type type, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || type.IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Convert(a.GetValue(i), type.GetElementType(), map, depth), i);
                return copy;
            }
            if (v is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object e in list) copy.Add(Convert(e, type.GetGenericArguments()[0], map, depth));
                return copy;
            }
            if (depth >= 10) return null;
            Type vt = v.GetType();
            object obj = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(vt, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
            CopyFields(v, obj, vt, map, depth + 1);
            return obj;
        }
    }
}
