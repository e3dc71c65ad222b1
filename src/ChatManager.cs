/*
 * Bolt-based chat router. At Bolt start it publishes itself as Instance and builds a command
 * lookup from the BaseChatCommand subclasses that carry a ChatCommand attribute. On the server or
 * in singleplayer, outgoing chat goes straight to SendServerMessage, where text starting with "/"
 * becomes a command and anything else is broadcast as an EventChatServerMessage. Clients instead
 * send an EventChatMessage to the server. Command replies travel as a versioned byte stream on the
 * world chat channel, or are handled locally. Incoming messages are turned into rich text and
 * raised through OnReceivedMessage.
 */
using Bolt;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

[BoltGlobalBehaviour]
public class ChatManager : GlobalEventListener
{
    // We still need some callback ...
    public EventHandler<ChatMessageEventArgs> OnReceivedMessage;

    /// <summary>
    /// Set in BoltStartBegin. Command responses reach players through this field, so it must be
    /// assigned before any command runs.
    /// </summary>
    public static ChatManager Instance;
    /// <summary>
    /// Maps each lowercased alias to its command instance. All aliases of one type share a single
    /// instance.
    /// </summary>
    private Dictionary<string, BaseChatCommand> m_allCommands;

    public ChatManager()
    {
    }

    public override void BoltStartBegin()
    {
        ChatManager.Instance = this;
        this.searchForCommands();
    }

    public void ReceivedWorldChatData(MemoryStream ms)
    {
        // Only clients decode this data. Replies whose player has no connection are handled
        // locally inside SendCommandResponse instead.
        if (GameVars.Session.IsServerOrSingleplayer)
            return;

        this.ReceiveCommandResponse(ms);
    }

    private void searchForCommands()
    {
        this.m_allCommands = new Dictionary<string, BaseChatCommand>();

        foreach (Type t in CUtils.FindAllDerivedTypes<BaseChatCommand>())
        {
            Attribute attrbute = Attribute.GetCustomAttribute(t, typeof(ChatCommandAttribute));

            if (attrbute == null)
            {
                Debug.LogError("Found chat command, without a chat command attribute (Type: " + t.ToString() + ")");
                continue;
            }

            ChatCommandAttribute att = (ChatCommandAttribute)attrbute;

            // The command type needs a parameterless constructor. Init then sets the help text and
            // minimum rank from the attribute.
            BaseChatCommand chat = (BaseChatCommand)Activator.CreateInstance(t);

            chat.Init(att.Info, att.MinRank);

            foreach (string key in att.Commands)
            {
                // Dictionary.Add throws on a duplicate key. Keys are lowercased, so two commands
                // sharing an alias in any letter case stop the scan with an exception.
                this.m_allCommands.Add(key.ToLower(), chat);
            }
        }
    }

    // will be called, when a chatmessage event is received
    // this function is also called for chatmessages created with sendServerMessage and sendServerAnnouncement
    public void ReceiveMessage(string nameORdata, EServerRank rank, string text, bool textIsKey, CountedItem item)
    {
        // Server rank means an announcement, in which nameORdata carries the '|'-joined format
        // values. Otherwise text takes precedence over an item. A message with neither still
        // raises OnReceivedMessage, with an empty string.
        StringBuilder sb = new StringBuilder();

        // Try to translate the key
        string msg = textIsKey && !string.IsNullOrEmpty(text) ? UIManager.GetLngInterface("Chat." + text) : text;

        if (rank == EServerRank.Server)
        {
            this.createAnnouncementText(sb, rank, msg, nameORdata);
        }
        else if (!string.IsNullOrEmpty(msg))
        {
            this.createMessageText(sb, nameORdata, rank, msg);
        }
        else if (item != null)
        {
            this.createItemText(sb, nameORdata, rank, item);
        }
        else
        {
            Debug.LogWarning("Received a message without text or item ... strange");
        }

        if (this.OnReceivedMessage != null)
        {
            this.OnReceivedMessage(this, new ChatMessageEventArgs(sb.ToString()));
        }
    }

    private void createAnnouncementText(StringBuilder sb, EServerRank rank, string text, string data)
    {
        string msg = text;

        // SendServerAnnouncement joined the values with '|' after turning every '|' inside them
        // into '?', so splitting restores the original count. For example, {"Bob","a|b"} travels
        // as "Bob|a?b" and comes back as {"Bob","a?b"}.
        if (!string.IsNullOrEmpty(data))
        {
            string[] values = data.Split('|');
            msg = CUtils.Format(msg, values);
        }

        sb.Append("<color=");
        sb.Append(getRankColor(rank));
        sb.Append(">");
        sb.Append(msg);
        sb.Append("</color>");
    }

    private void createMessageText(StringBuilder sb, string name, EServerRank rank, string text)
    {
        // Write name
        appendPlayerNameWithRank(sb, name, rank, true);
        sb.Append(": ");

        // Write message
        sb.Append(text);
    }

    private void createItemText(StringBuilder sb, string name, EServerRank rank, CountedItem item)
    {
        // Write name
        appendPlayerNameWithRank(sb, name, rank, true);
        sb.Append(": ");

        // Write item
        appendItem(sb, item);
    }

    public void SendChatMessage(string text)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            // Server and singleplayer skip the network and pass a null connection together with
            // the local player's rank.
            this.SendServerMessage(EntityManager.getCurrentPlayer(), null, GameVars.Account.getRank(EntityManager.getCurrentPlayer()), text, null);
        }
        else
        {
            // Clients send the raw text to the server only, reliably and in order.
            EventChatMessage evnt = EventChatMessage.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
            evnt.Message = text;
            evnt.Item = null;
            evnt.Send();
        }
    }

    public void SendChatItem(CountedItem item)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            this.SendServerMessage(EntityManager.getCurrentPlayer(), null, GameVars.Account.getRank(EntityManager.getCurrentPlayer()), null, item.asProtocolToken());
        }
        else
        {
            EventChatMessage evnt = EventChatMessage.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
            evnt.Message = null;
            evnt.Item = item.asProtocolToken();
            evnt.Send();
        }
    }

    public void SendServerMessage(Player p, BoltConnection connection, EServerRank rank, string text, IProtocolToken item)
    {
        // A leading "/" turns the text into a command, which is never broadcast. Items and all
        // other text go to everyone with the sender's name and rank and TextIsKey set to false.
        // This broadcast path needs a non-null player.
        if (!string.IsNullOrEmpty(text) && text.StartsWith("/"))
        {
            this.processCommand(p, connection, rank, ArgsConverter.getArgsFromText(text));
        }
        else
        {
            EventChatServerMessage evnt = EventChatServerMessage.Create(GlobalTargets.Everyone, ReliabilityModes.ReliableOrdered);

            evnt.Name = p.PlayerName;
            evnt.Rank = (int)rank;
            evnt.TextIsKey = false;
            evnt.Text = text;
            evnt.Item = item;

            evnt.Send();
        }
    }

    public void SendServerAnnouncement(string text, bool textIsKey, params string[] data)
    {
        // Replaces '|' inside each value with '?', changing the caller's array in place, because
        // '|' is the separator used in Name.
        if (data != null)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = data[i].Replace('|', '?');
            }
        }

        EventChatServerMessage evnt = EventChatServerMessage.Create(GlobalTargets.Everyone, ReliabilityModes.ReliableOrdered);

        // Announcements reuse the Name field for their format values. The Server rank is what
        // makes ReceiveMessage treat the event as an announcement.
        evnt.Name = data != null ? BoltUtils.Join(data, "|") : null;
        evnt.Rank = (int)EServerRank.Server;
        evnt.TextIsKey = textIsKey;
        evnt.Text = text;

        evnt.Send();
    }

    public void SendServerAnnouncementTo(Player p, string text, bool textIsKey, string data)
    {
        this.SendServerAnnouncementTo(GameVars.Session.getConnectionFromPlayer(p), text, textIsKey, new string[] { data });
    }

    public void SendServerAnnouncementTo(Player p, string text, bool textIsKey, string[] data)
    {
        this.SendServerAnnouncementTo(GameVars.Session.getConnectionFromPlayer(p), text, textIsKey, data);
    }

    public void SendServerAnnouncementTo(BoltConnection connection, string text, bool textIsKey, string data)
    {
        this.SendServerAnnouncementTo(connection, text, textIsKey, new string[] { data });
    }

    /// <summary>
    /// Uses the same encoding as SendServerAnnouncement but sends to one connection. A null
    /// connection, which getConnectionFromPlayer may return, means nothing is sent. The
    /// single-string overloads wrap their value in a one-element array.
    /// </summary>
    public void SendServerAnnouncementTo(BoltConnection connection, string text, bool textIsKey, string[] data)
    {
        if (connection == null)
            return;

        if (data != null)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = data[i].Replace('|', '?');
            }
        }

        EventChatServerMessage evnt = EventChatServerMessage.Create(connection, ReliabilityModes.ReliableOrdered);

        evnt.Name = data != null ? BoltUtils.Join(data, "|") : null;
        evnt.Rank = (int)EServerRank.Server;
        evnt.TextIsKey = textIsKey;
        evnt.Text = text;

        evnt.Send();
    }

    public void SendCommandResponse(Player p, string text)
    {
        // A null connection sends the reply straight to ReceiveCommandResponse; otherwise the
        // bytes are streamed on the world chat channel. The format is version byte 0x00 followed
        // by the text with leading and trailing CR/LF removed, which drops the newline that
        // AppendLine leaves on help lists.
        BoltConnection connection = GameVars.Session.getConnectionFromPlayer(p);

        MemoryStream ms = new MemoryStream();
        CUtils.WriteToStream(ms, (byte)0x00);
        CUtils.WriteToStream(ms, text.Trim('\r', '\n'));
        // Rewinds the stream so the local reader starts at the version byte. ToArray ignores the
        // position.
        ms.Position = 0;

        if (connection == null)
        {
            this.ReceiveCommandResponse(ms);
        }
        else
        {
            MultiplayerGameManager.StreamBytes(connection, MultiplayerGameManager.WorldChatChannel, ms.ToArray());
        }
    }

    private void ReceiveCommandResponse(MemoryStream ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);

        // Only version 0x00 is understood, and other versions are dropped without notice.
        if (version == 0x00)
        {
            string text = CUtils.ReadFromStreamString(ms);

            if (this.OnReceivedMessage != null)
            {
                this.OnReceivedMessage(this, new ChatMessageEventArgs(text));
            }
        }
    }

    private void processCommand(Player p, BoltConnection connection, EServerRank rank, string[] args)
    {
        if (args.Length < 1)
            return;

        BaseChatCommand chat = this.findCommand(args[0], rank);

        // Unknown commands and commands above the caller's rank get the same reply, so a low rank
        // cannot tell the two apart. The check relies on the numeric order of EServerRank.
        if (chat == null || rank < chat.MinRank)
        {
            this.SendCommandResponse(p, CUtils.Format("Command [<b>{0}</b>] not found!", args[0]));
            return;
        }

        chat.DoExecute(p, args);
    }

    private BaseChatCommand findCommand(string cmd, EServerRank rank)
    {
        // The lookup is case-insensitive because keys were lowercased when they were registered.
        cmd = cmd.ToLower();

        foreach (KeyValuePair<string, BaseChatCommand> pair in this.m_allCommands)
        {
            if (pair.Key == cmd)
            {
                return pair.Value;
            }
        }

        return null;
    }

    public static bool appendRank(StringBuilder sb, EServerRank rank)
    {
        // Users get no tag. The false result tells appendPlayerNameWithRank not to add a
        // separating space.
        if (rank == EServerRank.User)
        {
            return false;
        }

        sb.Append("[<color=");
        sb.Append(getRankColor(rank));
        sb.Append(">");
        sb.Append(UIManager.GetLngInterface(rank.ToString()));
        sb.Append("</color>]");
        return true;
    }

    public static void appendPlayerNameWithRank(StringBuilder sb, Player p, bool nameHasBrackets)
    {
        appendPlayerNameWithRank(sb, p.PlayerName, GameVars.Account.getRank(p), nameHasBrackets);
    }

    /// <summary>
    /// Example: a Moderator named Bob with brackets yields
    /// "[&lt;color=#00c000&gt;label&lt;/color&gt;] [Bob]", where label is the translated rank name.
    /// </summary>
    public static void appendPlayerNameWithRank(StringBuilder sb, string name, EServerRank rank, bool nameHasBrackets)
    {
        if (appendRank(sb, rank))
            sb.Append(" ");

        if (nameHasBrackets)
            sb.Append("[");
        sb.Append(name);
        if (nameHasBrackets)
            sb.Append("]");
    }

    public static void appendItem(StringBuilder sb, CountedItem item)
    {
        sb.Append("<todo-item-preview>");
    }

    public static string getRankColor(EServerRank rank)
    {
        if (rank == EServerRank.Server)
            return "#ffff00";
        if (rank == EServerRank.Developer)
            return "#ff0080";
        if (rank == EServerRank.Owner)
            return "#ff0000";
        if (rank == EServerRank.Gamemaster)
            return "#ff8000";
        if (rank == EServerRank.Moderator)
            return "#00c000";
        if (rank == EServerRank.Streamer)
            return "#00ffff";
        if (rank == EServerRank.Supporter)
            return "#00c4ff";

        // User and any rank not listed above fall back to this color.
        return "#ffffff";
    }
}
