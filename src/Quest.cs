/*
 * Marks a class, at most once and not inherited by subclasses, with a quest ID and tutorial flag
 * fixed at construction.
 */
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public class Quest : Attribute
{
    /// <summary>
    /// Chains to the two-argument constructor, so the tutorial flag defaults to false.
    /// </summary>
    public Quest(string id) : this(id, false)
    {
    }

    public Quest(string id, bool isTutorial)
    {
        ID = id;
        IsTutorial = isTutorial;
    }

    public string ID { get; private set; }
    public bool IsTutorial { get; private set; }
}
