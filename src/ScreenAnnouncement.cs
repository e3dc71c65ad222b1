/*
 * Shows announcements one at a time with a four-state machine. Idle takes the next queued
 * announcement. FadeIn raises the canvas group alpha over AnnouncementFadeTime. Showing waits
 * AnnouncementDuration, unless the announcement has unlimited time. FadeOut lowers the alpha and
 * returns to Idle. An announcement is built in steps: begin a creation, set the text and flags,
 * then end the creation. Ending it queues the announcement locally or, on a server, sends it over
 * the network. While the current announcement is set to pulse, its text brightness rises and
 * falls.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenAnnouncement : UIAutoFill
{
    public static ScreenAnnouncement Instance;

    public float AnnouncementFadeTime = 1.0f;
    public float AnnouncementDuration = 3.0f;

    public float PulseSpeed = 3f;
    public float PulseAmount = 0.2f;

    public CanvasGroup MainCanvasGroup;
    public TextMeshProUGUI ScreenText;

    private List<Announcement> m_listAnnouncements;
    private EState m_currentState;
    private float m_alpha;
    private float m_waitTimer;

    private float m_pulseValue;
    private float m_pulseChange;

    /// <summary>
    /// The announcement on screen. It is kept after fade-out until another one starts or
    /// skipAllAnnouncements clears it.
    /// </summary>
    private Announcement m_currentAnnouncement;

    /// <summary>
    /// Holds the announcement being built between the begin and end calls; every setter does
    /// nothing while this is null.
    /// </summary>
    private Announcement m_newAnnouncement;

    public override void OnAwake()
    {
        Instance = this;
        m_currentState = EState.Idle;
        // The canvas starts invisible until the first announcement fades in.
        MainCanvasGroup.alpha = 0.0f;
        m_listAnnouncements = new List<Announcement>();
    }

    public override void OnInit()
    {
        
    }

    public override void OnDeinit()
    {
        
    }

    void Update()
    {
        // The state machine, its timers and the pulse are paused while no player is present or the
        // player is loading.
        if (myPlayer == null || myPlayer.IsLoading) return;

        switch(m_currentState)
        {
            //Idle
            case EState.Idle:
                if (m_listAnnouncements.Count > 0)
                {
                    m_currentAnnouncement = m_listAnnouncements[0];
                    // Announcements are shown first in, first out.
                    m_listAnnouncements.RemoveAt(0);
                    ScreenText.text = m_currentAnnouncement.getText();
                    m_alpha = 0.0f;
                    m_currentState = EState.FadeIn;
                    ScreenText.color = Color.white;
                    m_pulseValue = 0f;
                    m_pulseChange = 1f;
                }
                break;

                //FadeIn
            case EState.FadeIn:
                // For example, a fade time of 1 s at 60 frames per second adds about 0.0167 per
                // frame, so full alpha is reached after about 60 frames.
                m_alpha += SGTimeManager.Instance.IngameDeltaTime / AnnouncementFadeTime;
                if(m_alpha > 1.0f)
                {
                    m_alpha = 1f;
                    m_waitTimer = AnnouncementDuration;
                    m_currentState = EState.Showing;
                }
                MainCanvasGroup.alpha = m_alpha;
                break;

                //Showing
            case EState.Showing:
                // An unlimited announcement stays in Showing until skipAllAnnouncements resets the
                // state.
                if(!m_currentAnnouncement.UnlimitedTime)
                {
                    m_waitTimer -= SGTimeManager.Instance.IngameDeltaTime;
                }
                if(m_waitTimer < 0f)
                {
                    m_currentState = EState.FadeOut;
                }
                break;

                //FadeOut
            case EState.FadeOut:
                m_alpha -= SGTimeManager.Instance.IngameDeltaTime / AnnouncementFadeTime;
                if(m_alpha < 0.0f)
                {
                    m_alpha = 0.0f;
                    m_currentState = EState.Idle;
                }
                MainCanvasGroup.alpha = m_alpha;
                break;
        }

        if(m_currentAnnouncement != null && m_currentAnnouncement.Pulsing)
        {
            m_pulseValue += m_pulseChange * SGTimeManager.Instance.IngameDeltaTime;
            if (m_pulseValue > 1.0f)
            {
                m_pulseValue = 1.0f;
                m_pulseChange = -1.0f;
            }
            else if(m_pulseValue < 0.0f)
            {
                m_pulseValue = 0.0f;
                m_pulseChange = 1.0f;
            }
            // With PulseAmount 0.2, white is scaled between 0.8 (pulse at 0) and 1.0 (pulse at 1).
            // The multiplication scales the text's alpha as well.
            ScreenText.color = Color.white * (1f - PulseAmount + m_pulseValue * PulseAmount);
        }
    }

    public void beginAnnouncementCreation()
    {
        m_newAnnouncement = new Announcement();
    }

    public void beginAnnouncementCreationFor(Player p)
    {
        // For the current player the announcement is built as a local one with no target player.
        if (p == EntityManager.getCurrentPlayer())
            beginAnnouncementCreation();
        else
            m_newAnnouncement = new Announcement(p);
    }

    public void setAnnouncementText(LngTextToken textToken)
    {
        if (m_newAnnouncement == null || textToken == null) return;
        m_newAnnouncement.setText(textToken);
    }

    public void setAnnouncementToUnlimitedTime()
    {
        if (m_newAnnouncement == null) return;
        m_newAnnouncement.setUnlimitedTime(true);
    }

    public void setAnnouncementToPulsing()
    {
        if (m_newAnnouncement == null) return;
        m_newAnnouncement.setPulse(true);
    }

    public void setAnnouncementToGlobal()
    {
        if (m_newAnnouncement == null) return;
        m_newAnnouncement.setGlobal(true);
    }

    public void endAnnouncementCreation()
    {
        if (m_newAnnouncement == null) return;
        // On a server, an announcement with a target player is sent only to that player's
        // connection and is not queued here. A global one is sent to all clients and is also
        // queued locally.
        if(GameVars.Session.IsServer)
        {
            if (m_newAnnouncement.myPlayer != null)
            {
                EventSendAnnouncement announceEvent = EventSendAnnouncement.Create(GameVars.Session.getConnectionFromPlayer(m_newAnnouncement.myPlayer), Bolt.ReliabilityModes.ReliableOrdered);
                announceEvent.Screen = true;
                announceEvent.TextToken = m_newAnnouncement.Text;
                announceEvent.Send();
                return;
            }
            else
            {
                if(m_newAnnouncement.Global)
                {
                    EventSendAnnouncement announceEvent = EventSendAnnouncement.Create(Bolt.GlobalTargets.AllClients, Bolt.ReliabilityModes.ReliableOrdered);
                    announceEvent.Screen = true;
                    announceEvent.TextToken = m_newAnnouncement.Text;
                    announceEvent.Send();
                }
            }
        }
        // The creation reference stays set after queuing, so setters called afterwards still
        // change this queued announcement until the next begin call.
        m_listAnnouncements.Add(m_newAnnouncement);
    }

    /// <summary>
    /// Drops queued announcements and hides the current one at once, without a fade.
    /// </summary>
    public void skipAllAnnouncements()
    {
        m_listAnnouncements.Clear();
        m_currentAnnouncement = null;
        m_currentState = EState.Idle;
        MainCanvasGroup.alpha = 0.0f;
    }   

    private enum EState
    {
        Idle,
        FadeIn,
        Showing,
        FadeOut,
    }

    /// <summary>
    /// Holds the text and display flags, plus a target player when the announcement is built for a
    /// player other than the current one.
    /// </summary>
    private class Announcement
    {
        public Player myPlayer;
        public LngTextToken Text;
        public bool UnlimitedTime;
        public bool Pulsing;
        public bool Global;

        public Announcement()
        {
            UnlimitedTime = false;
            Pulsing = false;
            Global = false;
        }

        public Announcement(Player p) : this()
        {
            myPlayer = p;
        }

        public void setText(LngTextToken text)
        {
            Text = text;
        }

        public void setPulse(bool b)
        {
            Pulsing = b;
        }

        public void setUnlimitedTime(bool b)
        {
            UnlimitedTime = b;
        }

        public void setGlobal(bool b)
        {
            Global = b;
        }

        public string getText()
        {
            // An announcement without text is shown as an empty string.
            if (Text == null) return string.Empty;
            return Text.getText();
        }
    }
}
