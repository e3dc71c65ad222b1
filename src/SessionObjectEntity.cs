/*
 * Shares session-wide time and player count. The owner writes the day-night time and the player
 * total into the state each tick. Clients copy them back through callbacks and refresh the client
 * list and name colours. The non-client side puts every newly connected client into this entity's
 * scope. Detached undoes what Attached registered on each side.
 */
using Bolt;

public class SessionObjectEntity : EntityEventListener<ISessionState> {
	#region BOLT INIT
	public override void Attached ()
	{
		if (GameVars.Session.IsClient) {
			state.AddCallback("Time", timeChanged);
			state.AddCallback("PlayerCount", playerCountChanged);
		} else {
			MultiplayerGameManager.OnClientConnected += OnClientConnected;
		}
	}

	public override void Detached ()
	{
		if (GameVars.Session.IsClient) {
			state.RemoveCallback ("Time", timeChanged);
			state.RemoveCallback ("PlayerCount", playerCountChanged);
		} else {
			MultiplayerGameManager.OnClientConnected -= OnClientConnected;
		}
	}
	#endregion

	private void OnClientConnected (object sender, ClientConnectionEventArgs args)
	{
		entity.SetScope (args.Connection, true);
	}

	public override void SimulateOwner ()
	{
		state.Time = DayNightCycle.Instance.getTime();
		state.PlayerCount = EntityManager.Instance.CountPlayers;
	}

	#region CALLBACKS
	void timeChanged() {
		DayNightCycle.Instance.setTime (state.Time);
	}


	void playerCountChanged() {
		EntityManager.Instance.setMPPlayerCount (state.PlayerCount);
		if (MultiplayerGameManager.OnClientsChanged != null)
			MultiplayerGameManager.OnClientsChanged (this, null);
		LivingHelper.RefreshNameColor ();
	}
	#endregion
}
