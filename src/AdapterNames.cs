/*
 * Names the action and axis keys that adapters record input under and that commands look input up
 * by, so both sides must use the same constant. It also sets the default keys for interact, jump
 * and evade, and the name of a gamepad setting.
 */
using UnityEngine;
using JetBrains.Annotations;

public class AdapterNames {
    
    
	public const string AXIS_MOVING_VERTICAL = "AMH";
	public const string MOVE_FORWARD = "MF";
	public const string MOVE_BACKWARD = "MB";
	public const string AXIS_MOVING_HORIZONTAL = "AMV";
	public const string MOVE_LEFT = "ML";
	public const string MOVE_RIGHT = "MR";
	public const string ACTION_ATTACK = "AA";
	public const string ACTION_SECONDARY_ATTACK = "ASA";
	public const string ACTION_INTERACT = "AI";
    public const KeyCode ACTION_INTERACT_KEY = KeyCode.F;
    public const string ACTION_JUMP = "AJ";
    public const KeyCode ACTION_JUMP_KEY = KeyCode.Space;
	public const string ACTION_EVADE = "AE";
	public const KeyCode ACTION_EVADE_KEY = KeyCode.LeftShift;

    public const string CONTROL_GAMEPAD = "GamePadEnabled";
}
