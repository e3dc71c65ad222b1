// Test scenes: "Name [Other ...]" is a scene holding one object named Name with the game's component Name (and the others it needs, the game's or the engine's), as Unity opens a test scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class TestScenes
    {
        static string[] s_components;

        /// <summary>Loads the scene alone; returns its object (Awake has run, Start comes with the next frame).
        /// An Other naming a part of the Ingame scene (Ingame, IngameSession, IngameWorld, IngameHud) puts that part's objects in the scene too.</summary>
        public static GameObject Open(string line)
        {
            s_components = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Scenes.TestScene = Build;
            SceneManager.LoadScene(s_components[0]);
            return GameObject.Find(s_components[0]);
        }

        static void Build(string name)
        {
            if (s_components == null || s_components[0] != name) return;
            GameObject obj = new GameObject(name);
            foreach (string component in s_components)
            {
                if (Scenes.BuildPart(component)) continue;
                Type type = typeof(StartupScript).Assembly.GetTypes().Concat(typeof(Component).Assembly.GetTypes()).FirstOrDefault(t => t.Name == component && typeof(Component).IsAssignableFrom(t));
                if (type == null) Debug.LogWarning("No component named " + component);
                else if (obj.GetComponent(type) == null) obj.AddComponent(type);
            }
            // As Unity's serializer leaves them in a saved scene, no serialized array or list of the scripts is null (an empty one stands there).
            foreach (MonoBehaviour script in obj.GetComponents<MonoBehaviour>())
                foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (Serialized(f) && f.GetValue(script) == null
                        && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                        f.SetValue(script, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
        }

        /// <summary>Whether Unity's serializer keeps the field (the inspector shows it unless hidden): public or [SerializeField], not [NonSerialized].</summary>
        internal static bool Serialized(FieldInfo f) => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized;
    }

    public static partial class Scenes
    {
        /// <summary>Builds the named part of the Ingame scene's table; false when the name is no part.</summary>
        internal static bool BuildPart(string part)
        {
            switch (part)
            {
                case "Ingame": IngameSession(); IngameWorld(); IngameHud(); return true;
                case "IngameSession": IngameSession(); return true;
                case "IngameWorld": IngameWorld(); return true;
                case "IngameHud": IngameHud(); return true;
                default: return false;
            }
        }
    }
}
