// Combat prefabs: mobs and NPCs, world objects (chests, breakables, resources) and drops, as the game's prefabs hold them.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static partial void Combat()
        {
            GameObject holder = new GameObject("CombatPrefabs");
            holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            BoltNetwork.RegisterPrefab(BoltPrefabs.Mob, Creature<Mob>("Mob", holder.transform));
            BoltNetwork.RegisterPrefab(BoltPrefabs.NPC, Creature<NPC>("NPC", holder.transform));
            BoltNetwork.RegisterPrefab(BoltPrefabs.WorldResource, WorldThing<WorldResource, BoxCollider>("WorldResource", holder.transform, (o, p) => o.ResourceParent = p));
            BoltNetwork.RegisterPrefab(BoltPrefabs.WorldRegrowResource, WorldThing<WorldRegrowResource, BoxCollider>("WorldRegrowResource", holder.transform, (o, p) => o.ResourceParent = p));
            BoltNetwork.RegisterPrefab(BoltPrefabs.WorldBreakable, WorldThing<WorldBreakable, SphereCollider>("WorldBreakable", holder.transform, (o, p) => o.ObjectParent = p));
            BoltNetwork.RegisterPrefab(BoltPrefabs.TreasureChest, WorldThing<WorldChest, BoxCollider>("TreasureChest", holder.transform, (o, p) => o.ChestParent = p));
            BoltNetwork.RegisterPrefab(BoltPrefabs.SharedWorldDrop, Drop(new GameObject("SharedWorldDrop"), holder.transform, true));
            Add("Prefab/Objects/ItemDrop", prefab => Drop(prefab, null, false));
            Add("Prefab/Objects/MoneyDrop", prefab => Drop(prefab, null, false));
            // A ground field: its entity and the render child its effect goes under.
            GameObject field = Scenes.Make("GroundEffectField", holder.transform);
            GameObject fieldRender = Scenes.Make("Render", field.transform);
            field.AddComponent<MultiplayerEffectFieldEntity>();
            field.AddComponent<GroundEffectField>().EffectParent = fieldRender.transform;
            BoltNetwork.RegisterPrefab(BoltPrefabs.GroundEffectField, field);
            // Weapon projectiles: a moving trigger that hits entities and the world.
            foreach (string arrow in new[] { "Projectile/ArrowBlue1_0", "Projectile/ScepterBasic" })
                Add("Prefab/Effects/" + arrow, prefab => {
                    prefab.AddComponent<Rigidbody>();
                    SphereCollider tip = prefab.AddComponent<SphereCollider>();
                    tip.isTrigger = true;
                    tip.radius = 0.1f;
                    EntityCollision hit = prefab.AddComponent<EntityCollision>();
                    hit.TriggerEntity = hit.TriggerWorld = true;
                    BaseProjectile p = prefab.AddComponent<BaseProjectile>();
                    p.Speed = 20f; p.MaxMeters = 20f;
                });
            // The clips the art would play: a swing raises its hit or shot as it ends; a slime's jump lands its hit.
            Animator.Clips = (anim, parameter) => {
                Living living = anim.GetComponentInParent<Living>();
                if (living == null) return null;
                if (parameter == "AttackBase")
                    return new Animator.Clip { Layer = 2, Tag = "Attack", Event = living.WeaponType == EWeaponType.Bow || living.WeaponType == EWeaponType.Scepter ? "WeaponProjectile" : "CloseRangeAttack", Parameter = { floatParameter = 1f } };
                if (parameter == "IsJumping" && living.GetComponent<AIAdapter>()?.AIBrain is SlimeBrain)
                    return new Animator.Clip { Layer = 2, Tag = "Attack", Event = "BrainEvent", Parameter = { stringParameter = "AEDD" } };
                return null;
            };
            // A regrowing plant's model shows its fruits on a child named Fruits.
            foreach (EWorldResourceType type in Enum.GetValues(typeof(EWorldResourceType)))
                if (WorldResourceHelper.getBoltPrefabFor(type).Value == BoltPrefabs.WorldRegrowResource.Value)
                    Add("Prefab/Items/Generic/Resources/" + type, prefab => new GameObject("Fruits").transform.SetParent(prefab.transform, false));
        }

        // A creature: its collider on the Entities layer, its entity, AI adapter and a render child with the animator.
        static GameObject Creature<T>(string name, Transform holder) where T : Mob
        {
            GameObject go = Entity(name, holder);
            CharacterController controller = go.AddComponent<CharacterController>();
            (controller.center, controller.stepOffset) = (new Vector3(0f, 1f, 0f), 0.8f); // it climbs one voxel (0.75)
            GameObject label = Scenes.Make("Name", go.transform);
            go.AddComponent<LivingCustomization>().TextName = label.AddComponent<TMPro.TextMeshPro>();
            go.AddComponent<AIAdapter>();
            // The health bar over its head: a filled and an empty part, one unit wide together.
            FloatingBar bar = go.AddComponent<FloatingBar>();
            bar.BarParent = Scenes.Make("HealthBar", go.transform).transform;
            bar.barOn = Scenes.Make<MeshRenderer>("BarOn", bar.BarParent).transform;
            bar.barOff = Scenes.Make<MeshRenderer>("BarOff", bar.BarParent).transform;
            (bar.Width, bar.colorOn, bar.colorOff) = (1f, Color.red, Color.black);
            go.AddComponent<MultiplayerMobEntity>();
            go.AddComponent<T>();
            if (typeof(T) == typeof(NPC)) Reach(go);
            return go;
        }

        // A teleporter (biome passage, dungeon entrance or exit): its data, the portal and the reach the interact key uses.
        static void Teleporter(GameObject prefab)
        {
            prefab.AddComponent<WorldTeleporterData>();
            prefab.AddComponent<WorldTeleporter>();
            Reach(prefab);
        }

        // The trigger around an object the player talks to or uses: walking into it registers the object for the interact key.
        // It sits on a child outside the Entities layer, attached to the object's rigidbody, so attacks and aggro don't see it.
        static void Reach(GameObject go)
        {
            go.AddComponent<Rigidbody>();
            GameObject child = Scenes.Make("Reach", go.transform);
            child.layer = LayerMask.NameToLayer("Ignore Raycast");
            SphereCollider reach = child.AddComponent<SphereCollider>();
            reach.isTrigger = true;
            reach.center = new Vector3(0f, 1f, 0f);
            reach.radius = 2.5f;
        }

        // A world object hit by attacks: collider on the Entities layer, object entity, and the parent its model is put under.
        static GameObject WorldThing<T, C>(string name, Transform holder, Action<T, Transform> parent) where T : WorldObject where C : Collider
        {
            GameObject go = Entity(name, holder);
            go.AddComponent<C>();
            go.AddComponent<MultiplayerObjectEntity>();
            parent(go.AddComponent<T>(), go.transform.GetChild(0));
            return go;
        }

        static GameObject Entity(string name, Transform holder)
        {
            GameObject go = Scenes.Make(name, holder);
            go.layer = LayerMask.NameToLayer("Entities");
            GameObject render = Scenes.Make("Render", go.transform);
            render.AddComponent<Animator>();
            return go;
        }

        // A drop: a trigger the player walks into, and the parent its item model turns under.
        static GameObject Drop(GameObject go, Transform holder, bool shared)
        {
            if (holder != null) go.transform.SetParent(holder, false);
            SphereCollider reach = go.AddComponent<SphereCollider>();
            reach.isTrigger = true;
            reach.radius = 2f;
            GameObject model = Scenes.Make("Model", go.transform);
            if (shared) go.AddComponent<MultiplayerSharedDropEntity>();
            go.AddComponent<WorldDrop>().ParentTransform = model.transform;
            return go;
        }
    }
}
