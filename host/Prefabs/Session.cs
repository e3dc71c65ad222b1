// Session prefabs (Bolt): the player's Human and the SessionObject, as the game's prefabs hold them.
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static partial void Session()
        {
            GameObject holder = new GameObject("SessionPrefabs");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);

            GameObject human = new GameObject("Human");
            human.transform.SetParent(holder.transform, false);
            human.layer = LayerMask.NameToLayer("Entities");
            human.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
            new GameObject("Render").transform.SetParent(human.transform, false);
            human.transform.Find("Render").gameObject.AddComponent<Animator>();
            GameObject label = new GameObject("Name");
            label.transform.SetParent(human.transform, false);
            human.AddComponent<PlayerCustomization>().TextName = label.AddComponent<TMPro.TextMeshPro>();
            human.AddComponent<InputAdapter>();
            human.AddComponent<MultiplayerPlayerEntity>();
            human.AddComponent<MultiplayerPlayerChunkLoader>();
            human.AddComponent<global::Player>();
            BoltNetwork.RegisterPrefab(BoltPrefabs.Human, human);

            GameObject session = new GameObject("SessionObject");
            session.transform.SetParent(holder.transform, false);
            session.AddComponent<SessionObjectEntity>();
            BoltNetwork.RegisterPrefab(BoltPrefabs.SessionObject, session);

            Add("Prefab/UI/ReceiveAnnouncementLine", prefab => prefab.AddComponent<TMPro.TextMeshProUGUI>());
        }
    }
}
