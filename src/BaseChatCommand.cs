/*
 * Base for every chat command: ChatManager creates one instance per command type, calls Init with
 * the attribute's help text and minimum rank, and routes each matching chat line to DoExecute.
 * DoExecute holds the calling player and the lowercased command word for the length of one Execute
 * call, so the response helpers and TryGetPlayer act on that player. SendResponseTo bolds format
 * arguments and passes the text to ChatManager.Instance. The remaining helpers parse argument
 * strings into absolute, relative or percentage numbers, item rarities and mob stages.
 */
using System;
using UnityEngine;

public abstract class BaseChatCommand
{
    private string m_info;
    private EServerRank m_minRank;

    /// <summary>
    /// Set only while DoExecute runs. One instance serves all aliases of its type, so subclasses
    /// compare this value to tell aliases such as god and ungod apart.
    /// </summary>
    private string m_curCommand;
    private Player m_curPlayer;

    public string Info { get { return this.m_info; } }
    public EServerRank MinRank { get { return this.m_minRank; } }
    protected string CurCommand { get { return this.m_curCommand; } }
    protected Player CurPlayer { get { return this.m_curPlayer; } }

    protected BaseChatCommand()
    {
    }

    public void Init(string info, EServerRank rank)
    {
        this.m_info = info;
        this.m_minRank = rank;
    }

    protected abstract void Execute(string[] args);

    /// <summary>
    /// Precondition: element 0 of args is the command word. Execute gets the array from
    /// ArgsConverter.popFirstElement, and subclasses read element 0 of that array as their first
    /// argument. The player is cleared afterwards, so a response sent outside an Execute call goes
    /// nowhere.
    /// </summary>
    public void DoExecute(Player p, string[] args)
    {
        this.m_curPlayer = p;
        this.m_curCommand = args[0].ToLower();

        this.Execute(ArgsConverter.popFirstElement(args));

        this.m_curPlayer = null;
        this.m_curCommand = string.Empty;
    }

    protected void SendResponse(string text)
    {
        this.SendResponseTo(this.m_curPlayer, text, null);
    }

    protected void SendResponse(string text, params object[] args)
    {
        this.SendResponseTo(this.m_curPlayer, text, args);
    }

    /// <summary>
    /// Each argument in the caller's array is replaced by a bold, bracketed copy. An argument whose
    /// text equals the current command word stays plain, so a help line like "/{0} info" reads
    /// "/biome info". Example: "Could not find player {0}!" with "Bob" becomes "Could not find
    /// player [&lt;b&gt;Bob&lt;/b&gt;]!". Text with null or no arguments is sent unformatted.
    /// </summary>
    protected void SendResponseTo(Player p, string text, params object[] args)
    {
        if (p == null)
            return;

        if (args != null)
        {
            for (int i = 0; i < args.Length; i++)
            {
                // Do not format command
                if (args[i].ToString() == this.CurCommand)
                    continue;

                args[i] = "[<b>" + args[i].ToString() + "</b>]";
            }
        }

        ChatManager.Instance.SendCommandResponse(p, args == null || args.Length == 0 ? text : CUtils.Format(text, args));
    }

    public void SendHelpResponse()
    {
        if (!string.IsNullOrEmpty(this.Info))
        {
            this.SendResponse(this.Info);
        }
        else
        {
            this.SendResponse("This chat command has no help text set.");
        }
    }

    protected void SendErrorResponse(string text, params object[] args)
    {
        this.SendResponse("<color=#ff0000>" + text + "</color>", args);
    }

    /// <summary>
    /// Targets the caller by default. When args has at least argslen entries, args[argsid] must
    /// name a player: if found, it returns true with that player; if not, it returns false after
    /// getPlayer has told the caller. Example: with argsid 0 and argslen 1, no arguments target the
    /// caller and ["Bob"] targets Bob.
    /// </summary>
    protected bool TryGetPlayer(string[] args, int argsid, int argslen, out Player target)
    {
        target = this.m_curPlayer;

        if (args.Length >= argslen)
        {
            Player p = this.getPlayer(args[argsid]);

            if (p != null)
            {
                target = p;
                return true;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Uses an exact, case-sensitive name match, and the first match wins. A miss is reported to
    /// the current player before null is returned.
    /// </summary>
    protected Player getPlayer(string name)
    {
        foreach (Player p in BaseManager<EntityManager>.Instance.getAllPlayer())
        {
            if (p.PlayerName == name)
            {
                return p;
            }
        }

        this.SendResponse("Could not find player {0}!", name);
        return null;
    }

    /// <summary>
    /// A leading + or - marks a relative value when that is allowed, and a trailing % marks a share
    /// of maxValueForPercentage. Example: "+10%" with old 50 and max 200 gives 50 + (int)(0.1 *
    /// 200) = 70. Only percentage results are clamped to 0..max. A failed parse returns false with
    /// result 0.
    /// </summary>
    protected bool setValue(out int result, string value, int oldValueForRelative, int maxValueForPercentage, bool allowRelative, bool allowPercentage)
    {
        bool isRelative = allowRelative &&
            (value.StartsWith("+") || value.StartsWith("-"));

        bool isPercentage = allowPercentage && value.EndsWith("%");

        result = 0;

        int val;
        // The % is stripped even when percentages are not allowed, so "50%" then parses as plain
        // 50. The sign is kept for TryParse, so "-5" without relative mode is an absolute -5.
        if (!int.TryParse(value.Trim(' ', '%'), out val))
            return false;

        if (isRelative)
        {
            if (isPercentage)
            {
                result = oldValueForRelative + (int)(val / 100.0f * maxValueForPercentage);
            }
            else
            {
                result = oldValueForRelative + val;
            }
        }
        else if (isPercentage)
        {
            result = (int)(val / 100.0f * maxValueForPercentage);
        }
        else
        {
            result = val;
        }

        if (isPercentage)
        {
            if (result < 0)
                result = 0;
            if (result > maxValueForPercentage)
                result = maxValueForPercentage;
        }

        return true;
    }

    /// <summary>
    /// Follows the same rules as the int overload but does not truncate: "+25%" with old 10 and max
    /// 40 gives 10 + 10 = 20, which is then checked against the 0..40 clamp.
    /// </summary>
    protected bool setValue(out float result, string value, float oldValueForRelative, float maxValueForPercentage, bool allowRelative, bool allowPercentage)
    {
        bool isRelative = allowRelative &&
            (value.StartsWith("+") || value.StartsWith("-"));

        bool isPercentage = allowPercentage && value.EndsWith("%");

        result = 0.0f;

        float val;
        if (!float.TryParse(value.Trim(' ', '%'), out val))
            return false;

        if (isRelative)
        {
            if (isPercentage)
            {
                result = oldValueForRelative + val / 100.0f * maxValueForPercentage;
            }
            else
            {
                result = oldValueForRelative + val;
            }
        }
        else if (isPercentage)
        {
            result = val / 100.0f * maxValueForPercentage;
        }
        else
        {
            result = val;
        }

        if (isPercentage)
        {
            if (result < 0)
                result = 0;
            if (result > maxValueForPercentage)
                result = maxValueForPercentage;
        }

        return true;
    }

    /// <summary>
    /// Short aliases match only in lower case. Any other value is tried as an enum name ignoring
    /// case, and Enum.Parse also accepts numeric strings. A failed parse returns false and leaves
    /// rarity at Junk. Here "e" means Epic, while TryGetMobStage maps "e" to Elite.
    /// </summary>
    protected bool TryGetItemRarity(string value, out EItemRarity rarity)
    {
        rarity = EItemRarity.Junk;

        switch (value)
        {
            case "c":
            case "com":
                rarity = EItemRarity.Common;
                break;

            case "m":
            case "mag":
                rarity = EItemRarity.Magic;
                break;

            case "r":
            case "rar":
                rarity = EItemRarity.Rare;
                break;

            case "s":
            case "spe":
            case "spcl":
                rarity = EItemRarity.Special;
                break;

            case "l":
            case "leg":
                rarity = EItemRarity.Legendary;
                break;

            case "e":
                rarity = EItemRarity.Epic;
                break;

            case "a":
            case "arti":
            case "arte":
                rarity = EItemRarity.Artifact;
                break;

            default:

                try
                {
                    rarity = (EItemRarity)Enum.Parse(typeof(EItemRarity), value, true);
                }
                catch
                {
                    return false;
                }

                break;
        }

        return true;
    }

    /// <summary>
    /// Uses the same scheme as TryGetItemRarity. "-" and "n" both give Normal, which is also the
    /// value left on failure.
    /// </summary>
    protected bool TryGetMobStage(string value, out EMobStage stage)
    {
        stage = EMobStage.Normal;

        switch (value)
        {
            case "-":
            case "n":
                stage = EMobStage.Normal;
                break;

            case "v":
            case "vet":
                stage = EMobStage.Veteran;
                break;

            case "e":
            case "eli":
                stage = EMobStage.Elite;
                break;

            case "l":
            case "leg":
                stage = EMobStage.Legendary;
                break;

            default:

                try
                {
                    stage = (EMobStage)Enum.Parse(typeof(EMobStage), value, true);
                }
                catch
                {
                    return false;
                }

                break;
        }

        return true;
    }
}
