/*
 * Marks a class, at most once and not inherited, with a single EBiomes value held in Biome.
 */
using System;
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public class BiomePrefabListAttribute : Attribute
{
    public EBiomes Biome;
    public BiomePrefabListAttribute(EBiomes biome)
    {
        Biome = biome;
    }
}
