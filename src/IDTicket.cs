/*
 * Carries a player's identity as a Bolt protocol token. The local side fills it with a Steam auth
 * session ticket and a Steam ID, and Write serializes it. The receiving side rebuilds it through
 * Read, which marks it as remote. Only remote tickets are validated: beginAuthSession hands the
 * ticket bytes to Steam and registers a callback, and that callback stores matching responses and
 * announces them through OnAuthResponseChanged. endAuthSession closes the session, and the load
 * and cancel calls return early on remote tickets.
 */
using UnityEngine;

using Steamworks;
using System;
using UdpKit;
using Bolt;

public class IDTicket : IProtocolToken {
	/// <summary>
	/// Steam validation callback registration, created in beginAuthSession and dropped in
	/// endAuthSession.
	/// </summary>
	protected Callback<ValidateAuthTicketResponse_t> m_authTicketResponse = null;
	public EventHandler OnAuthResultChanged = null;
	public EventHandler OnAuthResponseChanged = null;
	/// <summary>
	/// Size of the local ticket buffer, and the upper bound Read enforces on sizes taken from the
	/// network.
	/// </summary>
	private const int MaxSteamTicketSize = 1024;
	private byte[] m_steamTicketData;
	private HAuthTicket m_steamTicket;

	public CSteamID SteamID { get; private set; }
	public CSteamID OwnerSteamID { get; private set; }
	public bool isLocal { get; private set; }
	public EBeginAuthSessionResult AuthResult { get; private set; }
	public EAuthSessionResponse AuthResponse { get; private set; }
	public BoltConnection BoltConnection;

	public bool hasSteamID { get; private set; }
	public bool hasSteamTicket { get; private set; }

	public IDTicket () {
		isLocal = true;
		hasSteamTicket = false;
		hasServerTicket = false;
	}

	public IDTicket (UdpPacket packet) {
		Read (packet);
	}

	public void setSteamID(CSteamID steamID) {
		SteamID = steamID;
		hasSteamID = true;
	}

	public void loadSteamAuthSessionTicket(Action finish) {
		if (!isLocal)
			return;
		byte[] auth = new byte[MaxSteamTicketSize];
		// get the SessionTicket from local machine
		uint ticketSize;
		m_steamTicket = SteamUser.GetAuthSessionTicket(auth, auth.Length, out ticketSize);
		// A size of zero means no ticket was obtained, and the data array then has length zero.
		hasSteamTicket = ticketSize != 0;
		m_steamTicketData = new byte[ticketSize];
		// Copies only the used prefix, e.g. a 240-byte ticket out of the 1024-byte buffer.
		for (int i = 0; i < m_steamTicketData.Length; i++) {
			m_steamTicketData[i] = auth[i];
		}
		if (finish != null)
			finish();
	}

	public void cancelSteamAuthSessionTicket() {
		if (!isLocal)
			return;
		SteamUser.CancelAuthTicket (m_steamTicket);
	}

	public void beginAuthSession() {
		if (isLocal)
			return;
		AuthResult = SteamUser.BeginAuthSession (m_steamTicketData, m_steamTicketData.Length, SteamID);
		m_authTicketResponse = Callback<ValidateAuthTicketResponse_t>.Create (new Callback<ValidateAuthTicketResponse_t>.DispatchDelegate (this.OnAuthTicketResponse));

		if (OnAuthResultChanged != null)
			OnAuthResultChanged (this, null);
	}


	private void OnAuthTicketResponse(ValidateAuthTicketResponse_t param)
	{
		if (isLocal) // only on trustful local users
			return;
		// Every registered ticket receives all validation responses, so responses for other Steam
		// IDs are skipped.
		if (param.m_SteamID != SteamID)
			return;
		AuthResponse = param.m_eAuthSessionResponse;
		OwnerSteamID = param.m_OwnerSteamID;
		
		if (OnAuthResponseChanged != null)
			OnAuthResponseChanged(this, null);
	}

	public void endAuthSession() {
		m_authTicketResponse = null;
		// EndAuthSession is only called when BeginAuthSession reported OK, that is, when a session
		// was actually opened.
		if (isLocal || AuthResult != EBeginAuthSessionResult.k_EBeginAuthSessionResultOK)
			return;
		SteamUser.EndAuthSession (SteamID);
	}

	/// <summary>
	/// Used by server to save the state this ticket has on him, so he can regenerate the SpecialID
	/// Overhandling because multiple servers... is stupid :(
	/// </summary>
	public bool hasServerTicket { get; private set; }
	public void authOnServer() {
		hasServerTicket = true;
	}

	public string getSpecialIdentifier(bool forceOnline) {
		// The prefix is "l" for local and "o" otherwise; e.g. a remote ticket with Steam ID 123
		// gives "o123", and a local ticket without an ID gives "l".
		string s = isLocal && !forceOnline ? "l" : "o";
		if (hasSteamID)
			s += SteamID.m_SteamID.ToString ();
		return s;
	}

	/// <summary>
	/// Field order must mirror Write exactly: ticket flag, size, bytes, ID flag, optional ID,
	/// server-ticket flag.
	/// </summary>
	public void Read(UdpPacket packet) {
		isLocal = false;
		hasSteamTicket = packet.ReadBool ();
		int ticketSize = packet.ReadInt ();
		// The size comes from the packet, so it is bounded before the array is allocated.
		if (ticketSize < 0 || ticketSize > MaxSteamTicketSize)
			throw new FormatException ("Invalid ticket size: " + ticketSize);
		m_steamTicketData = new byte[ticketSize];
		for(int i = 0; i < m_steamTicketData.Length; i++) {
			m_steamTicketData[i] = packet.ReadByte();
		}
		hasSteamID = packet.ReadBool ();
		if(hasSteamID)
			SteamID = new CSteamID(packet.ReadULong());
		hasServerTicket = packet.ReadBool ();
	}

	public void Write(UdpPacket packet) {
		packet.WriteBool (hasSteamTicket);
		// A ticket that was never loaded serializes as size zero rather than throwing.
		if(m_steamTicketData == null)
			m_steamTicketData = new byte[0];
		packet.WriteInt (m_steamTicketData.Length);
		for(int i = 0; i < m_steamTicketData.Length; i++) {
			packet.WriteByte(m_steamTicketData[i]);
		}
		packet.WriteBool (hasSteamID);
		if (hasSteamID)
			packet.WriteULong (SteamID.m_SteamID);
		packet.WriteBool (hasServerTicket);
	}
}
