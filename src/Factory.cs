using System;

/// <summary>
/// Marks a BaseFactory subclass for creation at startup. WithID: its objects are built with
/// (name, id) from their FactoryObject attribute and can also be created by id; otherwise with
/// (name) only.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public class Factory : Attribute
{
    public bool WithID;

    public Factory() : this(false) { }

    public Factory(bool withID)
    {
        WithID = withID;
    }
}
