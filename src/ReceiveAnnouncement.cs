/*
 * Keeps a stacking list of short text announcements, each created from a prefab as a TextMeshPro
 * line under this transform. On each frame every line's timer counts down by in-game time. During
 * the last AnnouncementFadeOutTime seconds the line's alpha falls linearly, and the line is
 * destroyed once the alpha would drop below zero. AddAnnouncementFor shows the text directly for
 * the current player; for any other player it sends a reliable network event to that player's
 * connection.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReceiveAnnouncement : UIAutoFill
{
    /// <summary>
    /// Set in OnAwake, so it refers to the most recently awakened instance.
    /// </summary>
    public static ReceiveAnnouncement Instance;

    public int MaxAnnouncements = 10;
    public float AnnouncementDuration = 10.0f;
    public float AnnouncementFadeOutTime = 1.0f;

    private GameObject m_prefabTextLine;
    private List<Announcement> m_listAnnouncements;
    private Transform m_myTransform;

    public override void OnAwake()
    {
        Instance = this;
        m_listAnnouncements = new List<Announcement>();
        m_prefabTextLine = SGDataManager.Instance.LoadPrefabUI("ReceiveAnnouncementLine");
        m_myTransform = transform;
    }

    public override void OnInit()
    {
        
    }

    public override void OnDeinit()
    {
        
    }

    void Update()
    {
        // Timers pause while no player is present or the player is loading.
        if (myPlayer == null || myPlayer.IsLoading) return;

        // Expired lines are collected first and removed after the loop, because removing from a
        // list while enumerating it throws.
        List<Announcement> toRemove = new List<Announcement>();

        float accAlpha;
        foreach(Announcement ann in m_listAnnouncements)
        {
            ann.Time -= SGTimeManager.Instance.IngameDeltaTime;
            accAlpha = 1.0f;
            if(ann.Time <= AnnouncementFadeOutTime)
            {
                // For example, a fade time of 1 with 0.25 s left gives an alpha of 0.25. Once the
                // time drops below zero the alpha would be negative, and that marks the line for
                // removal.
                accAlpha = 1.0f - (AnnouncementFadeOutTime - ann.Time) / AnnouncementFadeOutTime;
                if(accAlpha < 0.0f)
                {
                    accAlpha = 0.0f;
                    toRemove.Add(ann);
                }
                ann.Alpha = accAlpha;
            }
        }

        foreach(Announcement ann in toRemove)
        {
            removeAnnouncement(ann);
        }
    }

    public void AddAnnouncementFor(Player p, LngTextToken textToken)
    {
        if(p == EntityManager.getCurrentPlayer())
        {
            AddAnnouncement(textToken);
        }
        else
        {
            EventSendAnnouncement announceEvent = EventSendAnnouncement.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
            // Screen is set to false here, while ScreenAnnouncement sends true for its own events.
            announceEvent.Screen = false;
            announceEvent.TextToken = textToken;
            announceEvent.Send();
        }
    }

    public void AddAnnouncement(LngTextToken textToken)
    {
        if (textToken == null) return;

        GameObject lineGO = Instantiate(m_prefabTextLine, m_myTransform);
        TextMeshProUGUI textMesh = lineGO.GetComponent<TextMeshProUGUI>();
        textMesh.text = textToken.getText();

        // The lifetime includes the fade, so a line stays fully visible for AnnouncementDuration
        // before it starts fading.
        m_listAnnouncements.Add(new Announcement(textMesh, AnnouncementDuration + AnnouncementFadeOutTime));

        // Only one entry is removed per add: the oldest, at index 0.
        if (m_listAnnouncements.Count > MaxAnnouncements)
        {
            removeAnnouncement(m_listAnnouncements[0]);
        }
    }

    private void removeAnnouncement(Announcement ann)
    {
        m_listAnnouncements.Remove(ann);
        Destroy(ann.TextMesh.gameObject);
    }

    private class Announcement
    {
        public TextMeshProUGUI TextMesh;
        public float Time;

        public Announcement(TextMeshProUGUI mesh, float time)
        {
            TextMesh = mesh;
            Time = time;
        }

        public float Alpha
        {
            get
            {
                return TextMesh.alpha;
            }
            set
            {
                TextMesh.alpha = value;
            }
        }
    }
}
