/*
 * Base component holding a world object's serialized bytes. SetData stores the stream, lets the
 * subclass parse it through ReceivedData, then raises OnReceivedData. getData rewinds to position
 * zero before returning.
 */
using System;
using System.IO;
using UnityEngine;



public  abstract class WorldObjectData : MonoBehaviour {

    public EventHandler OnReceivedData;

    MemoryStream m_Data = null;


    protected abstract void ReceivedData();

    public MemoryStream getData() {
        m_Data.Position = 0;
        return m_Data;
    }

    public long DataLength {
        get { return m_Data.Length; }
    }


    public void SetData(MemoryStream ms) {
        m_Data = ms;
        ReceivedData();
        if (OnReceivedData != null) {
            OnReceivedData.Invoke(this, null);
        }
    }
}
