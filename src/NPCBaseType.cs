/*
 * Base NPC behavior: holds the NPC's talking lines and steps each player separately through them,
 * opening one talking window per interaction. Init must run first, because window headers and line
 * keys are built from the owning NPC's name ID. Each player's place in the lines is kept in a
 * dictionary. With repeating text the index wraps to 0; otherwise it stops on the last line, where
 * InteractLastLine lets subclasses add options. Serialize and Deserialize write and read the
 * repeat flag and the lines behind a version byte.
 */
using System.Collections.Generic;
using System.IO;

public class NPCBaseType : ICraftingTable
{
    protected NPC myNPC;
    protected string[] myTalkingLines;
    private bool m_textRepeating;
    private Dictionary<Player, int> m_listTalkingIDs;

    public NPCBaseType(string name)
    {
        m_listTalkingIDs = new Dictionary<Player, int>();
        // Starts with an empty array, so CanBeInteractedWith stays false until setTextLines
        // supplies lines.
        setTextLines(null);
    }

    public virtual bool CanBeInteractedWith
    {
        get { return myTalkingLines != null && myTalkingLines.Length > 0; }
    }

    public virtual ECraftingTable meIsCraftingTable
    {
        get { return ECraftingTable.None; }
    }

    public void Init(NPC npc)
    {
        myNPC = npc;
        OnInit();
    }

    protected virtual void OnInit() { }

    public virtual void GenerateNew() { }

    public virtual bool Interact(Player p)
    {
        // Returns false without opening a window when there are no lines or no player.
        if (myTalkingLines == null || myTalkingLines.Length == 0 || p == null)
            return false;
        // With repeating text, isLastTalkingLine is always false, so InteractLastLine is never
        // reached and the lines cycle.
        if (!isLastTalkingLine(p))
            openNextWindowFor(p);
        else
            return InteractLastLine(p);
        return true;
    }

    protected virtual bool InteractLastLine(Player p)
    {
        openNextWindowFor(p);
        return true;
    }

    protected void openNextWindowFor(Player p)
    {
        // Passing true advances this player's index after the current line is read.
        BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(getTalkingHeader(), getTalkingLine(p, true), p.Position));
    }

    public void setTextLines(string textLines)
    {
        // Lines are split on '|' and empty segments are dropped, so "a||b" gives two lines.
        if (textLines != null)
            myTalkingLines = textLines.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
        else
            myTalkingLines = new string[0];
    }

    public void setTextRepeating(bool b)
    {
        m_textRepeating = b;
    }

    protected string getTalkingHeader()
    {
        return myNPC.getNameID();
    }

    protected string getTalkingLine(Player p, bool andIncrease)
    {
        // Produces a key "<nameID>.<trimmed line>", not the displayed text itself.
        string result = myNPC.getNameID() + "." + myTalkingLines[retrieveTalkingLineID(p)].Trim();
        if (andIncrease)
            increaseTalkingLineID(p);
        return result;
    }

    protected string getTalkingLine(string s)
    {
        return myNPC.getNameID() + "." + s.Trim();
    }

    /// <summary>
    /// Option keys append ".id" to the current line key, e.g. "&lt;nameID&gt;.&lt;line&gt;.1".
    /// </summary>
    protected string getTalkOption(Player p, int id)
    {
        return myNPC.getNameID() + "." + myTalkingLines[retrieveTalkingLineID(p)].Trim() + "." + id;
    }

    protected int retrieveTalkingLineID(Player p)
    {
        int result;
        if (m_listTalkingIDs.TryGetValue(p, out result))
            return result;
        return 0;
    }

    protected void increaseTalkingLineID(Player p)
    {
        int i = retrieveTalkingLineID(p) + 1;
        // With 3 lines, index 2 stays 2 when not repeating, and wraps to 0 when repeating.
        if (i >= myTalkingLines.Length)
            i = m_textRepeating ? 0 : myTalkingLines.Length - 1;
        m_listTalkingIDs[p] = i;
    }

    protected bool isLastTalkingLine(Player p)
    {
        // The last line only counts as last when the text does not repeat.
        return !m_textRepeating && retrieveTalkingLineID(p) == myTalkingLines.Length - 1;
    }

    public virtual void Serialize(MemoryStream ms)
    {
        // Version byte 0 comes first, then the flag, the line count and each line, in the order
        // Deserialize reads them.
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, m_textRepeating);
        CUtils.WriteToStream(ms, myTalkingLines.Length);
        for (int i = 0; i < myTalkingLines.Length; i++)
        {
            CUtils.WriteToStream(ms, myTalkingLines[i]);
        }
    }

    public virtual void Deserialize(MemoryStream ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version >= 0)
        {
            m_textRepeating = CUtils.ReadFromStreamBool(ms);
            int count = CUtils.ReadFromStreamInt(ms);
			myTalkingLines = new string[count];
			// A stored count above 100 makes deserialization throw.
			if (count > 100)
				throw new System.Exception();

            for (int i = 0; i < count; i++)
            {
                myTalkingLines[i] = CUtils.ReadFromStreamString(ms);
            }
        }
    }
}
