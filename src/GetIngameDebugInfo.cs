/*
 * Shows a debug line for the local player every tenth of a second. It includes the world seed, the
 * dungeon seed while the player is in an interior, the rounded x/z position and rotation, entity
 * counts, and level and XP progress. Until a current player is found, each Update only tries to
 * fetch one and leaves the text unchanged.
 */
using UnityEngine;
using TMPro;
using System.Text;

public class GetIngameDebugInfo : MonoBehaviour
{
    private TextMeshProUGUI m_myText;

    private float m_time;

    private Player m_player;

    // Use this for initialization
    void Start()
    {
        m_myText = GetComponent<TextMeshProUGUI>();
        m_time = 0.0f;
    }

    // Update is called once per frame
    void Update()
    {
        if (m_player == null)
        {
            m_player = EntityManager.getCurrentPlayer();
            // The frame that finds the player returns here, so the first text refresh happens on a
            // later frame.
            return;
        }

        m_time -= SGTimeManager.Instance.UnaffectedDeltaTime;
        if(m_time < 0.0f)
        {
            m_time = 0.1f;

            StringBuilder theStr = new StringBuilder();

            theStr.Append("Seed: " + TalDoriaWorldGen.WorldSeed);
            if(m_player.IsInterior)
            {
                theStr.Append(" - Dungeon Seed: " + m_player.DungeonID);
            }
            // Only x and z are shown; the height coordinate is left out.
            theStr.Append(" - Position: (" + Mathf.Round(m_player.Position.x) + ";" + Mathf.Round(m_player.Position.z) + ")");
            theStr.Append(" - Rotation: " + Mathf.Round(m_player.RotationValue));
            theStr.Append(" - Entities count: " + EntityManager.Instance.CountEntities + "/" + EntityManager.Instance.CountEntitiesUpdated + "/" + EntityManager.Instance.CountLivings);

            // XPProgress is scaled by 100 and rounded, so 0.456 is shown as 46%.
            theStr.Append("- Player [LVL: " + m_player.Level + "; XP: " + m_player.CurrentXP + "/" + m_player.XPForLevelUp + " (" + Mathf.Round(100.0f * m_player.XPProgress) + "%) ]");

            m_myText.text = theStr.ToString();
        }
    }
}
