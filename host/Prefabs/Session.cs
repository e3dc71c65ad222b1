// Session prefabs (Bolt): the player's Human and the SessionObject, as the game's prefabs hold them.
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static partial void Session()
        {
            GameObject holder = new GameObject("SessionPrefabs");
            // The holder stays inactive so every prefab built beneath it is inactive too, and
            // DontDestroyOnLoad on this root object keeps them through scene loads.
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);

            GameObject human = Scenes.Make("Human", holder.transform);
            human.layer = LayerMask.NameToLayer("Entities");
            CharacterController controller = human.AddComponent<CharacterController>();
            (controller.center, controller.stepOffset) = (new Vector3(0f, 1f, 0f), 0.8f); // it climbs one voxel (0.75)
            new GameObject("Render").transform.SetParent(human.transform, false);
            // Render is created and then found by name, so its Animator and MeshRenderer sit on
            // that child rather than on the root with the other components.
            human.transform.Find("Render").gameObject.AddComponent<Animator>();
            human.transform.Find("Render").gameObject.AddComponent<MeshRenderer>(); // the body /hide and /show switch
            GameObject label = Scenes.Make("Name", human.transform);
            human.AddComponent<PlayerCustomization>().TextName = label.AddComponent<TMPro.TextMeshPro>();
            human.AddComponent<InputAdapter>();
            human.AddComponent<MultiplayerPlayerEntity>();
            human.AddComponent<MultiplayerPlayerChunkLoader>();
            human.AddComponent<global::Player>();
            // The human is registered only once all its components are on it, under the Bolt
            // prefab id for the player.
            BoltNetwork.RegisterPrefab(BoltPrefabs.Human, human);

            GameObject session = Scenes.Make("SessionObject", holder.transform);
            session.AddComponent<SessionObjectEntity>();
            BoltNetwork.RegisterPrefab(BoltPrefabs.SessionObject, session);

            Add("Prefab/UI/ReceiveAnnouncementLine", prefab => prefab.AddComponent<TMPro.TextMeshProUGUI>());
        }
    }
}
