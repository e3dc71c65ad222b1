using UnityEngine;

/// <summary>
/// Per-weapon-type combat values; any type without its own branch falls back to the melee defaults.
/// </summary>
public static class WeaponHelper
{
    /// <summary>
    /// Gets the angle for attacks from a specific weapon type.
    /// Attacks will be casted in the angle of +/-[angle].
    /// Attacks always will be casted in the viewing direction of the caster.
    /// </summary>
    /// <param name="weapon"></param>
    /// <returns></returns>
    public static float getAngle(ItemWeapon weapon)
    {
        // The same half-angle applies to every weapon, so attacks cover the full half circle in
        // front of the caster.
        return 180f;
    }

    /// <summary>
    /// Gets the attack distance in meters for a specific weapon type.
    /// </summary>
    /// <param name="weapon"></param>
    /// <returns></returns>
    public static float getAttackDistance(ItemWeapon weapon)
    {
        if (weapon.WeaponType == EWeaponType.Sword)
        {
            return 3f;
        }

        if (weapon.WeaponType == EWeaponType.Bow)
        {
            return 15f;
        }

        if (weapon.WeaponType == EWeaponType.Scepter)
        {
            return 12.5f;
        }

        return 3f;
    }

    /// <summary>
    /// Gets the max auto aiming distance for each weapon type.
    /// If there is no enemy in that range, the attack will be executed in the viewing direction.
    /// </summary>
    /// <param name="weapon"></param>
    /// <returns></returns>
    public static float getAutoAimDistance(ItemWeapon weapon)
    {
        if (weapon.WeaponType == EWeaponType.Sword)
        {
            // Zero turns off auto aiming for swords, so their attacks always go in the viewing
            // direction.
            return 0f;
        }

        if (weapon.WeaponType == EWeaponType.Bow)
        {
            return 20f;
        }

        if (weapon.WeaponType == EWeaponType.Scepter)
        {
            return 15f;
        }

        // Weapon types without their own case get this distance, which is larger than their 3 m
        // attack distance.
        return 10f;
    }

    public static Vector3 getProjectilePosition(Living living)
    {
        if (living.WeaponType == EWeaponType.Bow)
        {
            // TransformDirection applies only rotation, not position, so the result is an offset
            // from the living's position, not a world point.
            return living.transform.TransformDirection(new Vector3(0.190f, 1.14f, 0.5f));
        }

        if (living.WeaponType == EWeaponType.Scepter)
        {
            return living.transform.TransformDirection(new Vector3(0.34f, 0.74f, 1f));
        }

        // This fallback is not rotated, so it is a point straight up at half the collider height.
        return new Vector3(0, 0.5f * living.ColliderHeight, 0);
    }

    public static float getProjectileSize(Living living)
    {
        if (living.WeaponType == EWeaponType.Bow)
        {
            return 0.1f;
        }
        if (living.WeaponType == EWeaponType.Scepter)
        {
            return 0.21f;
        }
        return 0.05f;
    }

    /// <summary>
    /// Gets the dodge chance multiplier. The more powerful the weapon, the less of a multiplier.
    /// </summary>
    /// <param name="itemWeapon">The enemy's item weapon.</param>
    /// <returns></returns>
    public static float getEvadeChanceMultiplier(ItemWeapon itemWeapon)
    {
        // A null weapon means no reduction to the evade chance.
        if (itemWeapon == null)
        {
            return 1f;
        }

        if (itemWeapon.WeaponType == EWeaponType.Scepter)
        {
            return 0.75f;
        }
        return 1f;
    }

    /// <summary>
    /// Gets the modifier for chance to parry.
    /// </summary>
    /// <param name="myWeapon">My item weapon.</param>
    /// <returns></returns>
    public static float getModifierForChanceToParry(ItemWeapon myWeapon)
    {
        // A null weapon gives no parry bonus, the same as EWeaponType.None.
        if (myWeapon == null)
        {
            return 0f;
        }

        return getModifierForChanceToParry(myWeapon.WeaponType);
    }

    public static float getModifierForChanceToParry(EWeaponType myWeapon)
    {
        if (myWeapon == EWeaponType.None)
        {
            return 0f;
        }

        if (myWeapon == EWeaponType.Bow)
        {
            return 0f;
        }

        if (myWeapon == EWeaponType.Scepter)
        {
            return 0.5f;
        }
        // Every type not named above, such as Sword, gets the full parry modifier.
        return 1f;
    }


    /// <summary>
    /// Gets the parry chance multiplier to get past an enemy.
    /// The more powerful the weapon, the less multiplier.
    /// </summary>
    /// <param name="enemyWeapon">The enemy item weapon.</param>
    /// <returns></returns>
    public static float getParryChanceMultiplier(ItemWeapon enemyWeapon)
    {
        if (enemyWeapon == null)
        {
            return 1f;
        }

        // Zero means the parry chance drops to nothing against a scepter.
        if (enemyWeapon.WeaponType == EWeaponType.Scepter)
        {
            return 0f;
        }

        if (enemyWeapon.WeaponType == EWeaponType.Bow)
        {
            return 0.5f;
        }
        return 1f;
    }
}
