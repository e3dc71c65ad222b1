/*
 * Projectile that, on hitting anything, damages up to three entities near its position. The damage
 * runs only on a server or in singleplayer, but every session destroys the projectile. Subclasses
 * can change what harming a target means by overriding harmEntity.
 */
using UnityEngine;

public class ExplosionProjectile : BaseProjectile
{
    public float Radius;

    public override void OnHitEntity(WorldEntity we)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            if (we.ImmuneToExplosionEffects)
            {
                harmEntity(we);
            }
            explosionEffect(myTransform.position);
        }

        DestroyMe();
    }

    public override void OnHitWorld(GameObject go)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            explosionEffect(myTransform.position);
        }
        
        DestroyMe();
    }

    private void explosionEffect(Vector3 position)
    {
        // find targets
        System.Collections.Generic.List<WorldEntity> targets =
            EntityManager.Instance.getAllEntitiesInArea(myTransform.position, Radius);

        // Because the list is sorted by distance, the cap of three picks the nearest entities that
        // qualify.
        WorldEntity[] t_array = EntityManager.sortListByDistance(targets, this.Position);

        // harm them
        int harmed = 0;
        for (int i = 0; i < t_array.Length; i++)
        {
            if (!t_array[i].CanReceiveDamage || t_array[i].ImmuneToExplosionEffects)
                continue;

            // no friendly fire
            Living living = t_array[i] as Living;
            if (living != null && myLiving.FactionID == living.FactionID)
                continue;

            RaycastHit info;
            Vector3 dir = (t_array[i].CenterPosition - position);
            Debug.DrawRay(position, t_array[i].CenterPosition - position, Color.blue, 10);
            // If a ray toward the target's center hits an attack collider on the way, the target
            // counts as under cover; it is skipped and does not count toward the cap.
            if (Physics.Raycast(position, dir, out info, dir.magnitude, LayerHelper.AttackColliders, QueryTriggerInteraction.Ignore))
            {
                // hit the ground, don't harm
                Debug.DrawRay(position, t_array[i].CenterPosition - position, Color.red, 60);
                continue;
            }
            else
            {
                // yay harmed!
                harmEntity(t_array[i]);
                if (++harmed >= 3)
                    break;
            }
        }
    }

    protected virtual void harmEntity(WorldEntity we)
    {
        // A zero or negative multiplier deals no damage.
        if (myMultiplier > 0)
            myLiving.addWeaponDamageToEntity(we, myMultiplier);
    }
}
