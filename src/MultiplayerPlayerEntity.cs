/*
 * Player variant of the living entity that runs movement through Bolt commands. Each tick the
 * controller packs its inputs into a command. ExecuteCommand applies that command to the Player
 * and records the resulting position, rotation, velocity and jump state, or restores those values
 * when Bolt resets the state for correction. It also forwards customization and death changes,
 * control gain and loss, and respawn requests to the Player.
 */
using Bolt;
using UnityEngine;

public class MultiplayerPlayerEntity : MultiplayerLivingEntity {
	#region INPUT-VARIABLES
	private Vector3 m_aimPoint;
	public Vector3 AimPoint { get { return m_aimPoint; } set { m_aimPoint = value; } }
	#endregion 
	#region COMPONENTS
	protected Player myPlayer;
	#endregion

	private int m_lastInteractFrame;

	#region BOLT INIT
	public override void Attached ()
	{
		base.Attached ();
		myPlayer = myLiving as Player; // must be set before custom!
		state.AddCallback ("Customization", OnCustomizationChanged); // if customization is changed, refresh the player
		state.AddCallback ("MyValues", OnMyValuesChanged);
		state.AddCallback ("IsDead", OnIsDead);
	}

	public override void Detached ()
	{
		base.Detached ();
	}
	#endregion

	#region CALLBACKS
	void OnCustomizationChanged() {
		CharacterCustomizationToken token = state.Customization as CharacterCustomizationToken;
		if (token != null)
			myPlayer.SetCustomization (token);
	}

	void OnMyValuesChanged() {
	}

	void OnIsDead() {
		myPlayer.updateDeadState ();
	}
	#endregion

	public override void ExecuteCommand (Command command, bool resetState)
	{
		CommandPlayerMovement cmd = (CommandPlayerMovement)command;
		if (resetState) {
			myTransform.position = cmd.Result.Position;
			myTransform.rotation = cmd.Result.Rotation;
			myPlayer.CurVelocity = cmd.Result.Velocity;
			myPlayer.CurVerticalSpeed = cmd.Result.VerticalSpeed;
			myPlayer.IsJumping = cmd.Result.IsJumping;
			myPlayer.IsGrounded = cmd.Result.IsGrounded;
		} else {
			myPlayer.IsBaseAttacking = cmd.Input.IsAttacking;
			// The controlling peer already has its own aim point, so only the other peers take it
			// from the command.
			if(!entity.hasControl)
				AimPoint = cmd.Input.AimPoint;
			// An interact request is acted on once per distinct frame, and only while it is
			// younger than CGlobals.NETWORK_INTERACT_FRAMES. The frame is stored either way, so a
			// stale request is dropped for good.
			if(m_lastInteractFrame != cmd.Input.InteractFrame) {
				if(BoltNetwork.serverFrame - cmd.Input.InteractFrame < CGlobals.NETWORK_INTERACT_FRAMES) // 1 Second before
					myPlayer.Interact();
				m_lastInteractFrame = cmd.Input.InteractFrame;
			}

			// && binds tighter than ||, so the forward input is used when attacking or when using
			// a skill that allows turning; otherwise zero is passed.
			myPlayer.updateMovement (cmd.Input.Move, myPlayer.IsAttacking || myPlayer.IsUsingSkill && myPlayer.CanTurn ? cmd.Input.Forward : Vector3.zero, cmd.Input.IsJumping);

			cmd.Result.Position = myPlayer.Position;
			cmd.Result.Rotation = myPlayer.Rotation;
			cmd.Result.Velocity = myPlayer.CurVelocity;
			cmd.Result.VerticalSpeed = myPlayer.CurVerticalSpeed;
			cmd.Result.IsJumping = myPlayer.IsJumping;
			cmd.Result.IsGrounded = myPlayer.IsGrounded;
		}
	}

	public override void SimulateController ()
	{
		ICommandPlayerMovementInput input = CommandPlayerMovement.Create ();
		
		input.Move = Move;
		input.Forward = Forward;
		input.IsAttacking = Attack;
		input.AimPoint = AimPoint;
		input.InteractFrame = InteractFrame;
		input.IsJumping = Jump;
		
		entity.QueueInput (input);
	}

	public override void ControlGained ()
	{
		Player player = myLiving as Player;
		if (player == null)
			return;
		player.SetControl (true);
	}

	public override void ControlLost ()
	{
		Player player = myLiving as Player;
		if (player == null)
			return;
		player.SetControl (false);
	}

	#region Eventhandler
	public override void OnEvent(EventPlayerTryRespawn evnt) {
		if(myPlayer.IsDead)
			myPlayer.Respawn ();
	}
	#endregion
}
