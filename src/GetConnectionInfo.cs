/*
 * Refreshes a TextMeshPro label with network statistics about once per second. A client connected
 * to a server shows bandwidth and ping for that one server link. A server or single-player session
 * instead goes through all connections: it sums their bandwidth and reports the minimum, average
 * and maximum ping. Each ping is shown in whole milliseconds, with the network ping first and the
 * aliased ping in parentheses.
 */
using UnityEngine;
using TMPro;
using System.Text;
using Bolt;

public class GetConnectionInfo : MonoBehaviour
{
    private TextMeshProUGUI m_myText;

    /// <summary>
    /// Seconds left until the next refresh; Start sets it to zero so the first frame with elapsed
    /// time refreshes.
    /// </summary>
    private float m_time;

    // Use this for initialization
    void Start()
    {
        m_myText = GetComponent<TextMeshProUGUI>();
        m_time = 0.0f;
    }

    // Update is called once per frame
    void Update()
    {
        m_time -= SGTimeManager.Instance.UnaffectedDeltaTime;
        if(m_time < 0.0f)
        {
            // Reset to a full second rather than added to the remainder, so any overshoot from a
            // long frame is dropped.
            m_time = 1.0f;

            StringBuilder theStr = new StringBuilder();

            if (!GameVars.Session.IsServerOrSingleplayer && BoltNetwork.server != null)
            {
                // Bits per second divided by 8*1024 gives kilobytes per second; for example 16384
                // bits/s is shown as 2.0.
                theStr.Append("BW/IN: " + string.Format("{0:0.0}", BoltNetwork.server.BitsPerSecondIn / (8.0f * 1024.0f)) + " kb/s");
                theStr.Append(" - BW/OUT: " + string.Format("{0:0.0}", BoltNetwork.server.BitsPerSecondOut / (8.0f * 1024.0f)) + " kb/s");
                // Ping is multiplied by 1000 and truncated by the int cast, so a ping of 0.0456 is
                // shown as 45.
                theStr.Append(" - PING: " + string.Format("{0:0}", (int)(1000.0f * BoltNetwork.server.PingNetwork)) + " (" + string.Format("{0:0}", (int)(1000.0f * BoltNetwork.server.PingAliased)) + ")");
            }
            else
            {
                int numConnections = 0;
                int totalBitsIn = 0;
                int totalBitsOut = 0;
                // The minimums start at int.MaxValue so the first connection's ping replaces them.
                float minPingNet = int.MaxValue;
                float avgPingNet = 0.0f;
                float maxPingNet = 0.0f;

                float minPing = int.MaxValue;
                float avgPing = 0.0f;
                float maxPing = 0.0f;

                foreach (BoltConnection c in BoltNetwork.connections)
                {
                    ++numConnections;
                    totalBitsIn += c.BitsPerSecondIn;
                    totalBitsOut += c.BitsPerSecondOut;
                    avgPingNet += c.PingNetwork;
                    avgPing += c.PingAliased;

                    if(c.PingNetwork < minPingNet)
                    {
                        minPingNet = c.PingNetwork;
                    }
                    if(c.PingNetwork > maxPingNet)
                    {
                        maxPingNet = c.PingNetwork;
                    }

                    if (c.PingAliased < minPing)
                    {
                        minPing = c.PingAliased;
                    }
                    if (c.PingAliased > maxPing)
                    {
                        maxPing = c.PingAliased;
                    }
                }

                // The averages are only divided when at least one connection was counted, which
                // avoids dividing by zero. With no connections the minimums are set back to zero,
                // so the label never shows the int.MaxValue start value.
                if(numConnections > 0)
                {
                    avgPingNet /= numConnections;
                    avgPing /= numConnections;
                }
                else
                {
                    minPingNet = 0.0f;
                    minPing = 0.0f;
                }

                theStr.Append("CONNS: " + numConnections);
                theStr.Append(" - BW/IN: " + string.Format("{0:0.0}", totalBitsIn / (8.0f * 1024.0f)) + " kb/s");
                theStr.Append(" - BW/OUT: " + string.Format("{0:0.0}", totalBitsOut / (8.0f * 1024.0f)) + " kb/s");
                theStr.Append(" - PING-MIN: " + string.Format("{0:0}", (int)(1000.0f * minPingNet)) + "ms (" + string.Format("{0}", (int)(1000.0f * minPing)) + ")");
                theStr.Append(" - PING-MED: " + string.Format("{0}", (int)(1000.0f * avgPingNet)) + " (" + string.Format("{0}", (int)(1000.0f * avgPing)) + ")");
                theStr.Append(" - PING-MAX: " + string.Format("{0}", (int)(1000.0f * maxPingNet)) + " (" + string.Format("{0}", (int)(1000.0f * maxPing)) + ")");
            }

            m_myText.text = theStr.ToString();
        }
    }
}
