/*
 * Declares a class-only attribute, usable once per class and not inherited, that stores a name.
 */
using System;

[AttributeUsage(System.AttributeTargets.Class, Inherited = false, AllowMultiple = false)]

public class Manager : System.Attribute
{
    public string Name;
    public Manager(string name)
    {
        Name = name;
    }
}
