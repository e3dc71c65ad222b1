// Interface prefabs: the menus' player preview (and the UI prefabs the screens load).
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static partial void Interface()
        {
            // The player model the character creation shows (DBCharacter.SpawnPlayer offline).
            Add("Prefab/Players/Human", prefab => {
                new GameObject("Render").transform.SetParent(prefab.transform, false);
                prefab.AddComponent<BoltEntity>();
                prefab.AddComponent<global::Player>();
                prefab.AddComponent<PlayerCustomization>();
                prefab.AddComponent<MultiplayerPlayerEntity>();
            });
            // The minimap's markers: an icon, and a cone for the direction.
            foreach (string type in new[] { "Player", "Friend", "NPC", "Enemy", "Dungeon", "Teleporter", "Passage", "OreVein", "Tree", "Plant" })
                Add("Prefab/UI/Map/Marker" + type, prefab => {
                    prefab.AddComponent<RectTransform>();
                    new GameObject("Cone").AddComponent<RectTransform>().SetParent(prefab.transform, false);
                });
        }
    }
}
