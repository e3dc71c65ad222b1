/*
 * Event data pairing a chat message with an optional item.
 */
using System;

public class ChatMessageEventArgs : EventArgs
{
    public string Message;
    public ItemBase Item;

    /// <summary>
    /// Leaves Item null when no item is given.
    /// </summary>
    public ChatMessageEventArgs(string message) : this(message, null) { }
    public ChatMessageEventArgs(string message, ItemBase item)
    {
        Message = message;
        Item = item;
    }
}
