// Stand-in for Steamworks.NET (namespace Steamworks): SteamUser (ID and auth session tickets) and SteamFriends.
using System;
using UnityEngine;

namespace Steamworks
{
    /// <summary>
    /// Tickets and sessions live in SteamAPI's process-wide tables. BeginAuthSession only checks
    /// that a ticket carries the given ID, and each response is posted and then dropped if its
    /// session has ended by then.
    /// </summary>
    public static class SteamUser
    {
        const int TicketSize = 12; // the user's ID (8 bytes) and the ticket's handle (4 bytes)

        public static CSteamID GetSteamID() { return new CSteamID(SteamSettings.UserId); }

        /// <summary>
        /// cbMaxTicket is ignored here, while Steam writes an opaque ticket within that size.
        /// </summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            uint h = ++SteamAPI.LastTicket;
            BitConverter.GetBytes(SteamSettings.UserId).CopyTo(pTicket, 0);
            BitConverter.GetBytes(h).CopyTo(pTicket, 8);
            pcbTicket = TicketSize;
            return new HAuthTicket { m_HAuthTicket = h };
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket)
        {
            uint h = hAuthTicket.m_HAuthTicket;
            SteamAPI.CanceledTickets.Add(h);
            foreach (var s in SteamAPI.AuthSessions)
                if (s.Value == h) PostResponse(new CSteamID(s.Key), EAuthSessionResponse.k_EAuthSessionResponseAuthTicketCanceled);
        }

        // Accepts only a ticket made for steamID; the response follows through Callback<ValidateAuthTicketResponse_t>.
        public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
        {
            if (cbAuthTicket != TicketSize || pAuthTicket.Length < TicketSize || BitConverter.ToUInt64(pAuthTicket, 0) != steamID.m_SteamID)
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
            uint h = BitConverter.ToUInt32(pAuthTicket, 8);
            SteamAPI.AuthSessions[steamID.m_SteamID] = h;
            PostResponse(steamID, SteamAPI.CanceledTickets.Contains(h) ? EAuthSessionResponse.k_EAuthSessionResponseAuthTicketCanceled : EAuthSessionResponse.k_EAuthSessionResponseOK);
            return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
        }

        public static void EndAuthSession(CSteamID steamID) { SteamAPI.AuthSessions.Remove(steamID.m_SteamID); }

        static void PostResponse(CSteamID id, EAuthSessionResponse r)
        {
            SteamAPI.Post(() =>
            {
                if (SteamAPI.AuthSessions.ContainsKey(id.m_SteamID))
                    Callback<ValidateAuthTicketResponse_t>.Raise(new ValidateAuthTicketResponse_t { m_SteamID = id, m_eAuthSessionResponse = r, m_OwnerSteamID = id });
            });
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() { return SteamSettings.UserName; }

        // The overlay is a device: only logged.
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) { Debug.Log("Steam overlay: invite dialog for lobby " + steamIDLobby); }
    }
}
