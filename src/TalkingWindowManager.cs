/*
 * Drives the NPC conversation window. A TalkingConfig carries the speaker's name, text lines and
 * optional answer choices with icons, and OpenWindow localizes them before handing them to
 * WindowTalking. When a player picks an answer, DoAnswerFor either runs the config's OnAnswer
 * callback directly (server or singleplayer) or sends the chosen index to the server as an
 * EventTalkingAnswer. Serialize writes neither the callback nor Position, so they stay on the side
 * that built the config.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

[Manager("Talking Window Manager")]
public class TalkingWindowManager : BaseWindowManager<TalkingWindowManager, TalkingWindowManager.TalkingConfig>
{
    public class TalkingConfig : ISerializable, BaseWindowManager<TalkingWindowManager, TalkingWindowManager.TalkingConfig>.WindowConfig
    {
        /// <summary>
        /// Invoked with the answering player and the chosen answer index. It is not serialized, so
        /// a config rebuilt from a stream has it null.
        /// </summary>
        public Action<Player, int> OnAnswer;

        public string NPCName;

        public string[] WindowText;
        public string[] Answers;
        public ushort[] AnswerIcons;

        public TalkingConfig() { }

        /// <summary>
        /// The shorter constructors wrap a single text into a one-element array and pass null for
        /// any answers and icons not given, all ending in the full constructor.
        /// </summary>
        public TalkingConfig(string windowName, string text, Vector3 position, Action<Player, int> callback = null) : this(windowName, new string[] { text }, null, null, position, callback) { }

        public TalkingConfig(string windowName, string text, string[] answers, ushort[] icons, Vector3 position, Action<Player, int> callback) : this(windowName, new string[] { text }, answers, icons, position, callback) { }

        public TalkingConfig(string windowName, string[] text, Vector3 position, Action<Player, int> callback) : this(windowName, text, null, null, position, callback) { }

        public TalkingConfig(string windowName, string[] text, string[] answers, ushort[] icons, Vector3 position, Action<Player, int> callback)
        {
            NPCName = windowName;
            WindowText = text;
            Answers = answers;
            AnswerIcons = icons;

            Position = position;

            OnAnswer = callback;
        }

        /// <summary>
        /// Reads fields in the exact order Serialize writes them. Answers and AnswerIcons stay null
        /// when the flag is false, and Position keeps its default because it is not in the stream.
        /// </summary>
        public TalkingConfig(MemoryStream ms)
        {
            NPCName = CUtils.ReadFromStreamString(ms);
            WindowText = CUtils.ReadFromStreamStringArray(ms);
            bool hasAnswers = CUtils.ReadFromStreamBool(ms);
            if (hasAnswers)
            {
                Answers = CUtils.ReadFromStreamStringArray(ms);
                AnswerIcons = CUtils.ReadFromStreamUShortArray(ms);
            }
        }

        public Vector3 Position { get; private set; }

        public void Serialize(MemoryStream ms)
        {
            CUtils.WriteToStream(ms, NPCName);
            CUtils.WriteToStream(ms, WindowText);
            // Answers are only sent when both arrays exist, are non-empty and have equal length.
            // For example, three answers with two icons writes false, and the receiver gets no
            // answers at all.
            bool hasAnswers = (Answers != null) && (AnswerIcons != null) && (Answers.Length > 0) && (AnswerIcons.Length == Answers.Length);
            CUtils.WriteToStream(ms, hasAnswers);
            if (hasAnswers)
            {
                CUtils.WriteToStream(ms, Answers);
                CUtils.WriteToStream(ms, AnswerIcons);
            }
        }
    }

    protected override byte getGameDataChannelID()
    {
        return MultiplayerGameManager.GAMECHANNEL_ID_TALKINGWINDOW;
    }

    protected override void sendClosingEvent(Player p)
    {
        EventTalkingClose e = EventTalkingClose.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
        e.Send();
    }

    /// <summary>
    /// Only acts if getConfig returns a config for the player; a missing config or a null callback
    /// makes the answer a silent no-op.
    /// </summary>
    private void DoPlayerAnswer(Player p, int answer)
    {
        TalkingConfig config = getConfig(p);
        if (config == null) { return; }

        if (config.OnAnswer != null)
        {
            config.OnAnswer(p, answer);
        }
    }

    public override void OpenWindow(TalkingConfig config)
    {
        // Transform Answers
        string[] realAnswers = config.Answers != null ? new string[config.Answers.Length] : null;
        // Each answer key is localized through GetLngNPC into a new array, leaving config.Answers
        // itself unchanged.
        if (realAnswers != null)
            for (int i = 0; i < realAnswers.Length; i++)
                realAnswers[i] = UIManager.GetLngNPC(config.Answers[i]);

        // Transform WindowText
        string requestedWindowText = string.Empty;
        // Several text lines are localized one by one and joined with single spaces, so keys
        // resolving to "Hello." and "Bye." become "Hello. Bye.". A null or empty array leaves the
        // text empty.
        if (config.WindowText != null && config.WindowText.Length > 0)
        {
            if (config.WindowText.Length > 1)
            {
                StringBuilder computedText = new StringBuilder();
                for (int i = 0; i < config.WindowText.Length; i++)
                {
                    if (i > 0)
                        computedText.Append(" ");
                    computedText.Append(UIManager.GetLngNPC(config.WindowText[i]));
                }
                requestedWindowText = computedText.ToString();
            }
            else
                requestedWindowText = UIManager.GetLngNPC(config.WindowText[0]);
        }

        // The NPC name uses the one-line localization, and the icons are passed through untouched,
        // possibly null.
        WindowTalking.Instance.ShowWindow(UIManager.GetLngNPCNameOneLine(config.NPCName), requestedWindowText, realAnswers, config.AnswerIcons);
    }

    public override void CloseWindow()
    {
        WindowTalking.Instance.CloseWindow();
    }

    public void DoAnswer(int answer)
    {
        DoAnswerFor(EntityManager.getCurrentPlayer(), answer);
    }

    /// <summary>
    /// On a client only the answer index is sent, reliably and in order, to the server. The
    /// callback itself runs only in the server or singleplayer branch.
    /// </summary>
    public void DoAnswerFor(Player p, int answer)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            DoPlayerAnswer(p, answer);
        }
        else
        {
            EventTalkingAnswer e = EventTalkingAnswer.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);
            e.Answer = answer;
            e.Send();
        }
    }
}
