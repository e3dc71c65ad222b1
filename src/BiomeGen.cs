/*
 * Declares a once-per-class attribute that pairs a class with a biome, a chance and a level range,
 * clamping the range into 0 to 100 with the minimum never above the maximum.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public class BiomeGen : Attribute
{
    public EBiomes Biome;
    public float Chance;
    private ushort m_minLevel, m_maxLevel = 100;

    public BiomeGen(EBiomes biome, float chance) : this(biome, chance, 1, 100)
    {
    }

    public BiomeGen(EBiomes biome, float chance, ushort minLevel) : this(biome, chance, minLevel, 100)
    {
    }

    public BiomeGen(EBiomes biome, float chance, ushort minLevel, ushort maxLevel)
    {
        Biome = biome;
        Chance = chance;
        // MinLevel is set first and clamped against the initial MaxLevel of 100, then MaxLevel is
        // clamped up to at least MinLevel, so (50, 20) yields 50..50.
        MinLevel = minLevel;
        MaxLevel = maxLevel;
    }

    public ushort MinLevel
    {
        get => m_minLevel;
        private set
        {
            m_minLevel = (ushort)Mathf.Clamp(value, 0, MaxLevel);
        }
    }

    public ushort MaxLevel
    {
        get => m_maxLevel;
        private set
        {
            m_maxLevel = (ushort)Mathf.Clamp(value, MinLevel, 100);
        }
    }
}
