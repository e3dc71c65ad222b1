/// <summary>
/// Maps an item rarity to its display colour, either as a Unity Color with an alpha the caller
/// picks or as a hex string without alpha. It also loads one sparkle effect prefab per rarity on
/// first request and caches it.
/// </summary>
public static class RarityHelper
{
    /// Loaded on demand in getSparkleForRarity()
    private static UnityEngine.GameObject[] SparklePrefabs;

    public static UnityEngine.Color getColorFromRarity(EItemRarity rarity, float alpha)
    {
        // Converts 0 to 255 channel values into the 0 to 1 range that UnityEngine.Color expects.
        const float scalar = 1f / 255f;

        switch (rarity)
        {
            case EItemRarity.Junk:  return new UnityEngine.Color(160f * scalar, 160f * scalar, 160f * scalar, alpha);
            case EItemRarity.Common:    return new UnityEngine.Color(240f * scalar, 240f * scalar, 240f * scalar, alpha);
            case EItemRarity.Magic:     return new UnityEngine.Color( 34f * scalar, 125f * scalar, 237f * scalar, alpha);
            case EItemRarity.Rare:      return new UnityEngine.Color(255f * scalar, 255f * scalar,   0f * scalar, alpha);
            case EItemRarity.Special:   return new UnityEngine.Color( 25f * scalar, 225f * scalar,  25f * scalar, alpha);
            case EItemRarity.Legendary: return new UnityEngine.Color(255f * scalar, 128f * scalar,   0f * scalar, alpha);
            case EItemRarity.Epic:      return new UnityEngine.Color(187f * scalar,   0f * scalar, 255f * scalar, alpha);
            case EItemRarity.Artifact:  return new UnityEngine.Color(255f * scalar,   0f * scalar, 128f * scalar, alpha);
        }

        // Fallback for any rarity not listed; it matches "#864057" in getHexFromRarity.
        return new UnityEngine.Color(134f * scalar, 64f * scalar, 87f * scalar, alpha);
    }

    /// <summary>
    /// Each string holds the same channel values as getColorFromRarity, written in hex: Junk's 160
    /// is a0, so it gives "#a0a0a0".
    /// </summary>
    public static string getHexFromRarity(EItemRarity rarity)
    {
        switch (rarity)
        {
            case EItemRarity.Junk:  return "#a0a0a0";
            case EItemRarity.Common:    return "#f0f0f0";
            case EItemRarity.Magic:     return "#227ded";
            case EItemRarity.Rare:      return "#ffff00";
            case EItemRarity.Special:   return "#19e119";
            case EItemRarity.Legendary: return "#ff8000";
            case EItemRarity.Epic:      return "#bb00ff";
            case EItemRarity.Artifact:  return "#ff0080";
        }

        return "#864057";
    }

    public static UnityEngine.GameObject getSparkleForRarity(EItemRarity rarity)
    {
        if (SparklePrefabs == null)
        {
            SparklePrefabs = new UnityEngine.GameObject[8];
        }

        // A rarity whose int value is 8 or more falls outside the array and throws.
        if (SparklePrefabs[(int)rarity] == null)
        {
            // The resource path comes from the enum name, such as "Sparkle/Rare". If the load
            // gives null, the slot stays empty and the next call loads again.
            SparklePrefabs[(int)rarity] = BaseManager<SGDataManager>.Instance.LoadPrefabEffects("Sparkle/" + rarity);
        }
        return SparklePrefabs[(int)rarity];
    }
}
