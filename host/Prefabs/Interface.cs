// Interface prefabs: the menus' player preview, the UI prefabs the screens load and the debug tiles.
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
            // A buff's slot in the HUD's buff list.
            Add("Prefab/UI/BuffSlot", prefab => {
                UIBuffSlot slot = prefab.AddComponent<UIBuffSlot>();
                Transform t = prefab.transform;
                (slot.Icon, slot.Frame, slot.DurationFill) = (Scenes.Make<UnityEngine.UI.Image>("Icon", t), Scenes.Make<UnityEngine.UI.Image>("Frame", t), Scenes.Make<UnityEngine.UI.Image>("DurationFill", t));
                slot.StackText = Scenes.Make<TMPro.TextMeshProUGUI>("StackText", t);
                slot.Tooltip = prefab.AddComponent<UITooltipDisplay>();
            });
            // The debug dungeon generator's coloured ground tiles (SGDataManager.LoadDebug).
            foreach (string tile in new[] { "RoomGround", "HallwayGround", "ConnectorGround", "HallwayGroundMerged", "RoomGroundMerged", "YellowGround", "RedGround" })
                Add("Debug/" + tile, prefab => prefab.AddComponent<MeshRenderer>());
        }
    }
}
