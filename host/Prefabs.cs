// The prefabs the game instantiates and looks a component up on: one short table an area (host/Prefabs/).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static readonly Dictionary<string, Action<GameObject>> s_builders = new Dictionary<string, Action<GameObject>>();

        /// <summary>Hands the engine and Bolt the prefab tables; called at boot.</summary>
        public static void Install()
        {
            s_builders.Clear();
            Resources.PrefabBuilder = (path, prefab) => {
                if (s_builders.TryGetValue(path, out Action<GameObject> build)) build(prefab);
            };
            Session(); World(); Combat(); Items(); Dungeon(); Interface();
        }

        /// <summary>The prefab that Resources.Load gives for this path gets these components and fields.</summary>
        static void Add(string path, Action<GameObject> build) { s_builders[path] = build; }

        static partial void Session();
        static partial void World();
        static partial void Combat();
        static partial void Items();
        static partial void Dungeon();
        static partial void Interface();
    }
}
