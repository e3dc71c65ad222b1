using System;
using System.Collections.Generic;

/// <summary>
/// Singleton registry of every concrete TObject class carrying a FactoryObject attribute, which
/// builds a new instance by the attribute's name (or id, for [Factory(true)]).
/// </summary>
public class BaseFactory<TFactory, TObject> where TFactory : BaseFactory<TFactory, TObject>, new() where TObject : class
{
    static TFactory _instance;

    private Dictionary<string, FactoryObject> m_byName;
    private Dictionary<int, FactoryObject> m_byID;
    private Dictionary<FactoryObject, Type> m_types;
    private bool m_withID;

    public BaseFactory()
    {
        m_byName = new Dictionary<string, FactoryObject>();
        m_byID = new Dictionary<int, FactoryObject>();
        m_types = new Dictionary<FactoryObject, Type>();

        Factory attr = (Factory)Attribute.GetCustomAttribute(GetType(), typeof(Factory));
        m_withID = attr != null && attr.WithID;

        foreach (Type t in typeof(TObject).Assembly.GetTypes())
        {
            if (t.IsAbstract || !typeof(TObject).IsAssignableFrom(t))
                continue;
            FactoryObject fo = (FactoryObject)Attribute.GetCustomAttribute(t, typeof(FactoryObject), false);
            if (fo == null)
                continue;
            // A duplicate name or id throws, so two classes cannot claim the same one.
            m_byName.Add(fo.Name, fo);
            if (m_withID)
                m_byID.Add(fo.ID, fo);
            m_types.Add(fo, t);
        }
    }

    public static TFactory Instance
    {
        get
        {
            if (_instance == null) { createInstance(); }
            return _instance;
        }
    }

    public static void createInstance()
    {
        _instance = new TFactory();
    }

    /// <summary>
    /// Null when no class has that name.
    /// </summary>
    public TObject createObject(string name)
    {
        FactoryObject fo;
        return name != null && m_byName.TryGetValue(name, out fo) ? create(fo) : null;
    }

    public TObject createObject(int id)
    {
        FactoryObject fo;
        return m_byID.TryGetValue(id, out fo) ? create(fo) : null;
    }

    private TObject create(FactoryObject fo)
    {
        object[] args = m_withID ? new object[] { fo.Name, fo.ID } : new object[] { fo.Name };
        return (TObject)Activator.CreateInstance(m_types[fo], args);
    }
}
