/*
 * Supplies a fixed level to any code that takes an IDropDropper, such as generateDrops.
 */
using UnityEngine;

public class DropDropperHelper : IDropDropper
{
    private ushort m_level;

    public DropDropperHelper(ushort level)
    {
        m_level = level;
    }

    public ushort Level
    {
        get { return m_level; }
    }
}
