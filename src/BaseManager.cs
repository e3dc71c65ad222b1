/*
 * Base for game-wide managers: each subclass takes its display name from its Manager attribute
 * and, through BaseManager<T>, gets one shared instance made on first access. That instance is
 * registered with MainManager and given OnAwake at once, while OnStart waits for MainManager's
 * next OnUpdate.
 */
using System;
using System.Reflection;

public abstract class BaseManager
{
    public string MyManagerName;

    public BaseManager()
    {
        MyManagerName = "Unknown";

        // GetType() gives the concrete subclass, so its own Manager attribute is read.
        Attribute attr = Attribute.GetCustomAttribute(GetType(), typeof(Manager));

        if (attr != null && attr is Manager)
        {
            MyManagerName = ((Manager)attr).Name;
        }
    }

    /* Separate OnAwake from constructor, since new objects fuck most things up */
    public virtual void OnAwake() { }

    public virtual void OnStart() { }
    public virtual void OnUpdate() { }
    public virtual void OnLateUpdate() { }
    public virtual void OnFixedUpdate() { }
    public virtual void OnDestroy() { }
}

public class BaseManager<T> : BaseManager where T : BaseManager<T>, new()
{
    static T _instance;
    public BaseManager() { }

    public static T Instance
    {
        get
        {
            if (_instance == null) { createInstance(); };
            return _instance;
        }
    }

    public static void createInstance()
    {
        _instance = Activator.CreateInstance<T>();

        MainManager.RegisterManager(_instance);

        _instance.OnAwake();
    }
}
